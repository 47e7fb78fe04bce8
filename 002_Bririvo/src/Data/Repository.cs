/*
 * Wraps each remote API endpoint in a typed static method, grouped by area in nested static
 * classes. Cached reads go through GetFromBestSourceAsync, which wraps the path in a DataQuery
 * with a DbCacheProcessor and hands it to DataProxy. The two uncached GETs use GetAsync, and form
 * submissions post a URL-encoded body through PostAsync. All three helpers resolve the relative
 * path against the shared ApiUrl with GetUri and attach the token header. They add an epuid header
 * from App.User whenever AuthenticationService reports a login. Public methods only build the
 * path, query string or form fields and pick a cache lifetime and CacheExpirationAction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Brimevex.Mobile.Data;
using Brimevex.Mobile.Net;
using Bririvo.Acquiring.Shared.Data.Model;
using Bririvo.Security;
using Bririvo.WebApi.Shared.Data.Model;
using Bririvo.WebApi.Shared.Data.ThemeAppModel;

namespace Bririvo.Data
{
    /// <summary>
    /// Holds no per-instance state. The only settable member is ApiUrl. Login state and the current
    /// user are read from AuthenticationService and App afresh on every request, so a login or
    /// logout changes the headers of the very next call without any reset here.
    /// </summary>
    public static class Repository
    {
        /// <summary>
        /// Base address for every request. GetUri parses it anew on each call and
        /// COMPLETE_ORDER_URL concatenates it, so assigning a new value redirects all later
        /// requests. It must be an absolute URI, because new Uri(string) throws UriFormatException
        /// for a relative one.
        /// </summary>
        public static string ApiUrl { get; set; } = "https://api.clinic.example";

        /// <summary>
        /// Resolves a relative path against ApiUrl by the standard URI rules. Every path passed
        /// within this class begins with a slash, so it replaces any path part of ApiUrl and keeps
        /// only scheme, host and port. If ApiUrl ended in /v1/, a path of
        /// /Prices/GetListEmployeeExam would still resolve at the host root. The query string after
        /// the question mark is carried over exactly as given.
        /// </summary>
        public static Uri GetUri(string url)
        {
            // The base is parsed on every call rather than stored, which is why a change to ApiUrl
            // is seen by the next request.
            return new Uri(new Uri(ApiUrl), url);
        }

        /// <summary>
        /// Shared path for every cached read. It resolves url and wraps it in a DataQuery&lt;T&gt;
        /// with the caller's refresh flag, cache lifetime, expiration action and progress
        /// callbacks. It then attaches a DbCacheProcessor and the request headers and returns the
        /// DataContainer&lt;T&gt; from DataProxy.GetDataObjectFromBestSourceAsync. Every caller in
        /// Repository passes expires and expirationAction explicitly, so the null and
        /// ClearDataObject defaults are not reached from here.
        /// </summary>
        private static async Task<DataContainer<T>> GetFromBestSourceAsync<T>(string url, bool refreshData, 
            TimeSpan? expires = null, 
            CacheExpirationAction expirationAction = CacheExpirationAction.ClearDataObject,
            Action onDownloadStarted = null, 
            Action onDownloadEnded = null,
            DataQuery<T>.CacheRefreshedDelegate onCacheRefreshed = null)
            where T : class
        {
            // IsShowMessages is fixed to true for all cached reads, whereas GetAsync and PostAsync
            // take the flag from their caller. Lifetime, action and the three callbacks are copied
            // straight from the arguments, and a null callback is passed on as null.
            var query = new DataQuery<T>
            {
                Uri = GetUri(url),
                IsShowMessages = true,
                IsRefreshData = refreshData,
                CacheExpires = expires,
                CacheExpirationAction = expirationAction,
                OnDownloadStarted = onDownloadStarted,
                OnDownloadEnded = onDownloadEnded,
                OnCacheRefreshed = onCacheRefreshed
            };
            // Assigned after the initializer because the processor is constructed from the
            // finished query. C# does not allow a local being declared to be referenced inside its
            // own object initializer.
            query.CacheProcessor = new DbCacheProcessor<T>(query);
            // The fixed token header goes on every cached request, whether or not anyone is logged
            // in.
            query.HttpHeaderParams.Add("token", "YOUR_APP_TOKEN");
            // Checked at each call, so a query built before login carries no epuid header and one
            // built after logout no longer has it.
            if (AuthenticationService.IsLoggedIn)
            {
                // WebUtility.UrlEncode escapes reserved characters such as plus, slash and equals
                // and turns spaces into plus signs, so an id like a+b/c= is sent as a%2Bb%2Fc%3D.
                // App.User must be set whenever IsLoggedIn is true, because it is dereferenced
                // here.
                query.HttpHeaderParams.Add("epuid", WebUtility.UrlEncode(App.User.PatientEncUid));
            }
            // No try or catch surrounds the call, so any exception from DataProxy reaches the
            // public wrapper and its caller unchanged.
            return await DataProxy.GetDataObjectFromBestSourceAsync(query);
        }

        /// <summary>
        /// Plain GET that bypasses DataQuery and the cache store; GetIsPasswordAvailableAsync and
        /// RemoveSchedule use it. Unlike GetFromBestSourceAsync it has no class constraint on T,
        /// which is what lets GetIsPasswordAvailableAsync ask for a nullable bool.
        /// </summary>
        private static async Task<T> GetAsync<T>(string url, bool showMessages)
        {
            // A new dictionary per call, so headers added for one request never end up on another.
            // The token and epuid rules here repeat those in GetFromBestSourceAsync and PostAsync.
            // The three blocks must change together to keep every request identified the same way.
            var httpHeaderParams = new Dictionary<string, string>();
            httpHeaderParams.Add("token", "YOUR_APP_TOKEN");
            // Same per-call login test as the cached path: the epuid header is present only while
            // AuthenticationService reports a login.
            if (AuthenticationService.IsLoggedIn)
            {
                httpHeaderParams.Add("epuid", WebUtility.UrlEncode(App.User.PatientEncUid));
            }
            // The value returned is whatever Http.GetJsonAsync yields for T; no status or null
            // check is made at this level, and showMessages is passed on untouched.
            return await Http.GetJsonAsync<T>(GetUri(url), httpHeaderParams, showMessages);
        }

        /// <summary>
        /// Sends content as the request body to the resolved path, with the same headers as
        /// GetAsync. Every caller in Repository passes a FormUrlEncodedContent and showMessages set
        /// to true.
        /// </summary>
        private static async Task<T> PostAsync<T>(string url, HttpContent content, bool showMessages)
        {
            // Built afresh for each post; the header block is identical to the one in GetAsync and
            // GetFromBestSourceAsync.
            var httpHeaderParams = new Dictionary<string, string>();
            httpHeaderParams.Add("token", "YOUR_APP_TOKEN");
            if (AuthenticationService.IsLoggedIn)
            {
                httpHeaderParams.Add("epuid", WebUtility.UrlEncode(App.User.PatientEncUid));
            }
            // No retry or error mapping happens here; the awaited result of Http.PostJsonAsync is
            // returned directly to the public method.
            return await Http.PostJsonAsync<T>(GetUri(url), content, httpHeaderParams, showMessages);
        }


        /// <summary>
        /// Payment order calls: two form posts that start or finish an order, and one cached read
        /// of an order's state. Both posts set IsPreAuthEnabled and AllowImplicitPatientId to the
        /// literal True. They send the group id, bill list and bill total in the same format.
        /// </summary>
        public static class Acquiring
        {

            /// <summary>
            /// This address is absolute and is built on the same base as GetUri.
            /// </summary>
            public static string COMPLETE_ORDER_URL => ApiUrl + "/Acquiring/AutoCompleteOrder";

            /// <summary>
            /// The form always enables pre-authorisation, requests the DESKTOP page view and allows
            /// an implicit patient id. Amount and BririvoBillsAmount are separate fields.
            /// </summary>
            public static async Task<CreateOrderResult> CreateOrder(long amount,
                string payer, 
                string email,
                int? bririvoGroupId,
                List<Guid> bririvoBills,
                long bririvoBillsAmount)
            {
                // FormUrlEncodedContent writes a key with an empty value when its value is null. A
                // null bririvoGroupId or bririvoBills therefore still sends the key.
                // long.ToString writes plain digits without grouping, so an amount of 150000 goes
                // as "150000".
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("IsPreAuthEnabled", "True"),
                    new KeyValuePair<string, string>("Amount", amount.ToString()),
                    new KeyValuePair<string, string>("PageView", "DESKTOP"),
                    new KeyValuePair<string, string>("ReturnUrl", COMPLETE_ORDER_URL),
                    new KeyValuePair<string, string>("Payer", payer),
                    new KeyValuePair<string, string>("Email", email),
                    new KeyValuePair<string, string>("BririvoGroupId", bririvoGroupId != null ? bririvoGroupId.Value.ToString() : null),
                    new KeyValuePair<string, string>("BririvoBills", bririvoBills != null ? String.Join(",", bririvoBills) : null),
                    new KeyValuePair<string, string>("BririvoBillsAmount", bririvoBillsAmount.ToString()),
                    new KeyValuePair<string, string>("AllowImplicitPatientId", "True"),
                });

                // The CreateOrderResult comes back exactly as Http.PostJsonAsync produced it.
                // ReturnUrl carries COMPLETE_ORDER_URL, which reads ApiUrl at the moment the form
                // is built, so it follows any earlier change to ApiUrl.
                return await PostAsync<CreateOrderResult>("/Acquiring/CreateOrder", content, true);
            }

            /// <summary>
            /// Finishes an order from a payment data string instead of an amount, and sends no
            /// Amount, PageView or ReturnUrl field. paymentData must not be null, since
            /// Encoding.UTF8.GetBytes throws ArgumentNullException for a null string before any
            /// request is made.
            /// </summary>
            public static async Task<CompleteOrderResult> AppleCompleteOrder(string paymentData,
                string payer,
                string email,
                int? bririvoGroupId,
                List<Guid> bririvoBills,
                long bririvoBillsAmount)
            {
                // PaymentData is UTF-8 encoded and then Base64 encoded; for example the two
                // characters ab become the bytes 0x61 0x62 and are sent as YWI=. Base64 text can
                // hold plus, slash and equals, which FormUrlEncodedContent percent-escapes in the
                // body. BririvoBills joins the Guids in their default hyphenated 36-character
                // form, separated by commas, and an empty list sends an empty value.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("IsPreAuthEnabled", "True"),
                    new KeyValuePair<string, string>("PaymentData", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(paymentData))),
                    new KeyValuePair<string, string>("Payer", payer),
                    new KeyValuePair<string, string>("Email", email),
                    new KeyValuePair<string, string>("BririvoGroupId", bririvoGroupId != null ? bririvoGroupId.Value.ToString() : null),
                    new KeyValuePair<string, string>("BririvoBills", bririvoBills != null ? String.Join(",", bririvoBills) : null),
                    new KeyValuePair<string, string>("BririvoBillsAmount", bririvoBillsAmount.ToString()),
                    new KeyValuePair<string, string>("AllowImplicitPatientId", "True"),
                });

                // Posted with showMessages true, the same flag CreateOrder uses, and answered with
                // a CompleteOrderResult.
                return await PostAsync<CompleteOrderResult>("/Acquiring/AppleCompleteOrder", content, true);
            }

            /// <summary>
            /// Reads the state of one order through the cache path, but always with refreshData
            /// true whatever the caller wants. It also uses a one-second lifetime and
            /// StartRefreshOnly. It is the only wrapper in Repository that fixes refreshData
            /// instead of taking it as a parameter.
            /// </summary>
            public static async Task<DataContainer<OrderState>> GetOrderState(Guid orderId,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<OrderState>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // orderId is written with Guid.ToString, which gives 32 lowercase hex digits in
                // hyphenated groups with no braces, directly after orderId=.
                return await GetFromBestSourceAsync<OrderState>(
                        "/Acquiring/GetOrderState?orderId=" + orderId.ToString(),
                        true,
                        TimeSpan.FromSeconds(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Article text and images, each keyed by article id plus the requested width, height and
        /// exactSize flag. Both calls cache for two days with ClearDataObject.
        /// </summary>
        public static class Articles
        {
            /// <summary>
            /// The three size arguments become part of the URL, so each size combination is a
            /// separate request. For articleId 7, width 320, height 240 and exactSize true, the
            /// path is
            /// /Articles/GetText?articleId=7&amp;width=320&amp;height=240&amp;exactSize=True,
            /// because a bool concatenates as True or False.
            /// </summary>
            public static async Task<DataContainer<Article>> GetText(int articleId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Article>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // refreshData comes from the caller, while the two-day lifetime and
                // ClearDataObject are fixed here.
                return await GetFromBestSourceAsync<Article>(
                        "/Articles/GetText?articleId=" + articleId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Same query shape and cache settings as GetText, returning a list of Image instead of
            /// one Article. Values are not range-checked: a width of 0 or a negative height is sent
            /// as written.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int articleId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // The path differs from GetText only in the endpoint name, so the same id and
                // sizes address the images of that article.
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Articles/GetImages?articleId=" + articleId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Form posts that create a consultation, change one, and confirm one with a numeric code;
        /// none of them goes through the cache. List-valued fields are sent as comma-joined text,
        /// and a null array still sends its key.
        /// </summary>
        public static class Consultation
        {

            /// <summary>
            /// Only isManual is converted from bool, giving True or False. The id and date arrays
            /// are joined one by one, and their lengths are not compared here.
            /// </summary>
            public static async Task<ConsultationResult> Add(string lastName, string firstName, string middleName, string phone, 
                string comment, bool isManual, int[] employeeIds, string[] employeeDates, int[] diagnosticIds, string[] diagnosticDates)
            {
                // Date strings are joined exactly as passed, so a date that itself contains a
                // comma cannot be told apart from two entries once joined. With employeeIds {4, 9}
                // and employeeDates {d1, d2}, the decoded form values are EmployeeIds=4,9 and
                // EmployeeDates=d1,d2.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("LastName", lastName),
                    new KeyValuePair<string, string>("FirstName", firstName),
                    new KeyValuePair<string, string>("MiddleName", middleName),
                    new KeyValuePair<string, string>("Phone", phone),
                    new KeyValuePair<string, string>("Comment", comment),
                    new KeyValuePair<string, string>("IsManual", isManual.ToString()),
                    new KeyValuePair<string, string>("EmployeeIds", employeeIds != null ? string.Join(",", employeeIds) : null),
                    new KeyValuePair<string, string>("EmployeeDates", employeeDates != null ? string.Join(",", employeeDates) : null),
                    new KeyValuePair<string, string>("DiagnosticIds", diagnosticIds != null ? string.Join(",", diagnosticIds) : null),
                    new KeyValuePair<string, string>("DiagnosticDates", diagnosticDates != null ? string.Join(",", diagnosticDates) : null),
                });

                // Returns the ConsultationResult from the post; Update and VerifyCode return the
                // same type.
                return await PostAsync<ConsultationResult>("/Consultation/Add", content, true);
            }

            /// <summary>
            /// Sends the consultation id with a new comment and the four list fields. Name, phone
            /// and isManual are not in this form, so they cannot be changed through it.
            /// </summary>
            public static async Task<ConsultationResult> Update(Guid consultationUid, string comment,
                int[] employeeIds, string[] employeeDates, int[] diagnosticIds, string[] diagnosticDates)
            {
                // consultationUid is written in the hyphenated Guid form; the four arrays follow
                // the same join and null rules as in Add.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("ConsultationUid", consultationUid.ToString()),
                    new KeyValuePair<string, string>("Comment", comment),
                    new KeyValuePair<string, string>("EmployeeIds", employeeIds != null ? string.Join(",", employeeIds) : null),
                    new KeyValuePair<string, string>("EmployeeDates", employeeDates != null ? string.Join(",", employeeDates) : null),
                    new KeyValuePair<string, string>("DiagnosticIds", diagnosticIds != null ? string.Join(",", diagnosticIds) : null),
                    new KeyValuePair<string, string>("DiagnosticDates", diagnosticDates != null ? string.Join(",", diagnosticDates) : null),
                });

                return await PostAsync<ConsultationResult>("/Consultation/Update", content, true);
            }

            /// <summary>
            /// code is an int, so leading zeros are lost: a code typed as 0427 becomes 427 and is
            /// sent as 427.
            /// </summary>
            public static async Task<ConsultationResult> VerifyCode(Guid consultationUid, int code)
            {
                // Only two fields: the consultation id and the code as plain decimal digits.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("ConsultationUid", consultationUid.ToString()),
                    new KeyValuePair<string, string>("Code", code.ToString())
                });

                return await PostAsync<ConsultationResult>("/Consultation/VerifyCode", content, true);
            }
        }

        /// <summary>
        /// Department data: details, section details, the full list, images and section lists.
        /// Every call here caches for two days with ClearDataObject. Only GetDetails, GetList and
        /// GetImages put width, height and exactSize into the query.
        /// </summary>
        public static class Departments
        {
            /// <summary>
            /// For departmentId 3, width 600, height 400 and exactSize false, the path is
            /// /Departments/GetDetails?departmentId=3&amp;width=600&amp;height=400&amp;exactSize=False.
            /// </summary>
            public static async Task<DataContainer<Department>> GetDetails(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Department>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // Two days with ClearDataObject, the same as every other Departments call.
                return await GetFromBestSourceAsync<Department>(
                        "/Departments/GetDetails?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Keyed only by sectionId. No size parameters are sent, so the request is the same for
            /// any display size.
            /// </summary>
            public static async Task<DataContainer<DepartmentSection>> GetSectionDetails(int sectionId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<DepartmentSection>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // The section id is the whole query string, for example
                // /Departments/GetSectionDetails?sectionId=5.
                return await GetFromBestSourceAsync<DepartmentSection>(
                        "/Departments/GetSectionDetails?sectionId=" + sectionId,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// The whole department list, with size parameters but no id filter.
            /// </summary>
            public static async Task<DataContainer<List<Department>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Department>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // The query starts with width because no id comes first:
                // /Departments/GetList?width=200&height=150&exactSize=False for those values.
                return await GetFromBestSourceAsync<List<Department>>(
                        "/Departments/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Images for one department, with the same two-day settings as its details.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Departments/GetImages?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Sections of one department, keyed only by departmentId and sent without sizes.
            /// </summary>
            public static async Task<DataContainer<List<DepartmentSection>>> GetSections(int departmentId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<DepartmentSection>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<DepartmentSection>>(
                        "/Departments/GetSections?departmentId=" + departmentId,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Takes no filter at all. The path is fixed, so the only inputs are the refresh flag
            /// and the callbacks.
            /// </summary>
            public static async Task<DataContainer<List<DepartmentSection>>> GetSectionsPoly(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<DepartmentSection>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<DepartmentSection>>(
                        "/Departments/GetSectionsPoly",
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Diagnostic data: details, an unfiltered list, a consult list, lists filtered by
        /// department, section, disease, equipment or theme app id, and images. Details and images
        /// cache for two days and every list for twelve hours, all with ClearDataObject.
        /// </summary>
        public static class Diagnostics
        {
            /// <summary>
            /// For diagnosticId 12 with width 100, height 100 and exactSize true:
            /// /Diagnostics/GetDetails?diagnosticId=12&amp;width=100&amp;height=100&amp;exactSize=True.
            /// </summary>
            public static async Task<DataContainer<Diagnostic>> GetDetails(int diagnosticId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Diagnostic>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Diagnostic>(
                        "/Diagnostics/GetDetails?diagnosticId=" + diagnosticId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// This full list keeps for twelve hours, while the full lists in Departments and
            /// Diseases keep for two days.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Same query and cache settings as GetList, sent to the separate GetListConsult path.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListConsult(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListConsult?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id. The size parameters follow the id in the same order as in
            /// GetDetails.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by a department section, sent under the name sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListByDepartmentSection(int sectionId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListByDepartmentSection?sectionId=" + sectionId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by disease id. Diseases.GetListByDiagnostic queries the other direction
            /// with the same twelve-hour lifetime.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListByDisease(int diseaseId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListByDisease?diseaseId=" + diseaseId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by equipment id, with twelve hours and ClearDataObject like the other
            /// filtered lists.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListByEquipment(int equipmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListByEquipment?equipmentId=" + equipmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// appId is a Guid concatenated in its default hyphenated lowercase form, followed by
            /// the size parameters.
            /// </summary>
            public static async Task<DataContainer<List<Diagnostic>>> GetListByThemeApp(Guid appId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Diagnostic>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Diagnostic>>(
                        "/Diagnostics/GetListByThemeApp?appId=" + appId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Images keep the two-day lifetime used for details rather than the twelve hours of
            /// the lists.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int diagnosticId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Diagnostics/GetImages?diagnosticId=" + diagnosticId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Disease data. Details, the full list and images cache for two days. The lists filtered
        /// by department, section, diagnostic, operation, therapy or theme app cache for twelve
        /// hours, all with ClearDataObject.
        /// </summary>
        public static class Diseases
        {
            /// <summary>
            /// For diseaseId 21, width 300, height 200 and exactSize false:
            /// /Diseases/GetDetails?diseaseId=21&amp;width=300&amp;height=200&amp;exactSize=False,
            /// kept for two days.
            /// </summary>
            public static async Task<DataContainer<Disease>> GetDetails(int diseaseId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Disease>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Disease>(
                        "/Diseases/GetDetails?diseaseId=" + diseaseId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Unlike the filtered lists below, the full disease list keeps for two days.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id for twelve hours; Diagnostics, Employees, Equipments,
            /// Operations and Therapies have a call with the same query shape.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by section id, sent as sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByDepartmentSection(int sectionId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByDepartmentSection?sectionId=" + sectionId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by diagnostic id, the counterpart of Diagnostics.GetListByDisease.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByDiagnostic(int diagnosticId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByDiagnostic?diagnosticId=" + diagnosticId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by operation id, with twelve hours and ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByOperation(int operationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByOperation?operationId=" + operationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by therapy id, with twelve hours and ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByTherapy(int therapyId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByTherapy?therapyId=" + therapyId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by theme app Guid, written in its hyphenated form.
            /// </summary>
            public static async Task<DataContainer<List<Disease>>> GetListByThemeApp(Guid appId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Disease>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Disease>>(
                        "/Diseases/GetListByThemeApp?appId=" + appId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Disease images, kept for two days like the details.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int diseaseId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Diseases/GetImages?diseaseId=" + diseaseId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Employee data. GetBasicDataByUid is the only call keyed by a Guid employee id, and its
        /// seven-day lifetime is the longest in Repository. GetDetails and GetImages keep for two
        /// days and every list for twelve hours, all with ClearDataObject.
        /// </summary>
        public static class Employees
        {
			/// <summary>
			/// employeeUid is written as a hyphenated Guid, so for width 64, height 64 and
			/// exactSize true the query ends &amp;width=64&amp;height=64&amp;exactSize=True after
			/// the Guid.
			/// </summary>
			public static async Task<DataContainer<Employee>> GetBasicDataByUid(Guid employeeUid, int width, int height, bool exactSize, bool refreshData,
				Action onDownloadStarted = null,
				Action onDownloadEnded = null,
				DataQuery<Employee>.CacheRefreshedDelegate onCacheRefreshed = null)
			{
				// Seven days, unlike the two days of GetDetails, even though both return an
				// Employee.
				return await GetFromBestSourceAsync<Employee>(
						"/Employees/GetBasicDataByUid?employeeUid=" + employeeUid + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
						refreshData,
						TimeSpan.FromDays(7),
						CacheExpirationAction.ClearDataObject,
						onDownloadStarted,
						onDownloadEnded,
						onCacheRefreshed);
			}

			/// <summary>
			/// Integer-keyed details call, cached for two days instead of seven.
			/// </summary>
			public static async Task<DataContainer<Employee>> GetDetails(int employeeId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Employee>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Employee>(
                        "/Employees/GetDetails?employeeId=" + employeeId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Takes the specialization as a Guid. GetListBySpecialization takes an int id and uses
            /// a different path.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListBySpecializationUid(Guid specializationUid, int width, int height, bool exactSize, bool refreshData,
				Action onDownloadStarted = null,
				Action onDownloadEnded = null,
				DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListBySpecializationUid?specializationUid=" + specializationUid + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Integer specialization id, twelve hours, ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListBySpecialization(int specializationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListBySpecialization?specializationId=" + specializationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id, sent first in the query before the sizes.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by section id, sent as sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListByDepartmentSection(int sectionId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListByDepartmentSection?sectionId=" + sectionId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by operation id; Operations.GetListByEmployee queries the other direction.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListByOperation(int operationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListByOperation?operationId=" + operationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Unfiltered employee list with sizes only, kept for twelve hours.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Same shape and settings as GetList, sent to the GetListAdministration path.
            /// </summary>
            public static async Task<DataContainer<List<Employee>>> GetListAdministration(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Employee>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Employee>>(
                        "/Employees/GetListAdministration?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Employee images, kept for two days.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int employeeId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Employees/GetImages?employeeId=" + employeeId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Equipment data: details and the full list for two days, filtered lists for twelve hours
        /// and images for two days, all with ClearDataObject.
        /// </summary>
        public static class Equipments
        {
            /// <summary>
            /// For equipmentId 8, width 500, height 300 and exactSize false:
            /// /Equipments/GetDetails?equipmentId=8&amp;width=500&amp;height=300&amp;exactSize=False.
            /// </summary>
            public static async Task<DataContainer<Equipment>> GetDetails(int equipmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Equipment>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Equipment>(
                        "/Equipments/GetDetails?equipmentId=" + equipmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// The full equipment list keeps for two days, as in Departments and Diseases.
            /// </summary>
            public static async Task<DataContainer<List<Equipment>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Equipment>>(
                        "/Equipments/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id for twelve hours.
            /// </summary>
            public static async Task<DataContainer<List<Equipment>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Equipment>>(
                        "/Equipments/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by diagnostic id, the counterpart of Diagnostics.GetListByEquipment.
            /// </summary>
            public static async Task<DataContainer<List<Equipment>>> GetListByDiagnostic(int diagnosticId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Equipment>>(
                        "/Equipments/GetListByDiagnostic?diagnosticId=" + diagnosticId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by operation id, the counterpart of Operations.GetListByEquipment.
            /// </summary>
            public static async Task<DataContainer<List<Equipment>>> GetListByOperation(int operationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Equipment>>(
                        "/Equipments/GetListByOperation?operationId=" + operationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by therapy id, the counterpart of Therapies.GetListByEquipment.
            /// </summary>
            public static async Task<DataContainer<List<Equipment>>> GetListByTherapy(int therapyId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Equipment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Equipment>>(
                        "/Equipments/GetListByTherapy?therapyId=" + therapyId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Equipment images, kept for two days.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int equipmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Equipments/GetImages?equipmentId=" + equipmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Operation data: details and images for two days, and the full list and every filtered
        /// list for twelve hours, all with ClearDataObject.
        /// </summary>
        public static class Operations
        {
            /// <summary>
            /// For operationId 15, width 400, height 400 and exactSize true:
            /// /Operations/GetDetails?operationId=15&amp;width=400&amp;height=400&amp;exactSize=True.
            /// </summary>
            public static async Task<DataContainer<Operation>> GetDetails(int operationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Operation>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Operation>(
                        "/Operations/GetDetails?operationId=" + operationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Unlike Diseases and Equipments, the full operation list keeps for twelve hours
            /// rather than two days.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id for twelve hours.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by section id, sent as sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByDepartmentSection(int sectionId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByDepartmentSection?sectionId=" + sectionId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by disease id, the counterpart of Diseases.GetListByOperation.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByDisease(int diseaseId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByDisease?diseaseId=" + diseaseId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by an int employee id, the counterpart of Employees.GetListByOperation.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByEmployee(int employeeId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByEmployee?employeeId=" + employeeId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by equipment id for twelve hours.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByEquipment(int equipmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByEquipment?equipmentId=" + equipmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by theme app Guid in hyphenated form.
            /// </summary>
            public static async Task<DataContainer<List<Operation>>> GetListByThemeApp(Guid appId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Operation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Operation>>(
                        "/Operations/GetListByThemeApp?appId=" + appId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Operation images, kept for two days.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int operationId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Operations/GetImages?operationId=" + operationId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Patient calls: phone and password verification posts, an uncached password check, cached
        /// reads of records, schedules, payments and orders, and schedule removal. The cached reads
        /// take no patient id and rely on the epuid header the helpers add after login. Each of
        /// them reads App.User.IsDemoMode, so App.User must be set before they run.
        /// </summary>
        public static class Patient
        {
            /// <summary>
            /// Card and phone go as plain form fields. FormUrlEncodedContent escapes a leading plus
            /// in a phone number as %2B, so the server decodes it back to a plus.
            /// </summary>
            public static async Task<VCodeSendSmsResult> SendSmsCodeAsync(string card, string phone)
            {
                // Only two fields are posted; no session id exists yet at this step.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("Card", card),
                    new KeyValuePair<string, string>("Phone", phone)
                });

                // The reply is a VCodeSendSmsResult; its fields are read by the caller, not here.
                return await PostAsync<VCodeSendSmsResult>("/Patient/SendSmsCode", content, true);
            }

            /// <summary>
            /// sessionId is sent as a hyphenated Guid and code as a plain int. As in
            /// Consultation.VerifyCode, a code with leading zeros loses them.
            /// </summary>
            public static async Task<VCodeVerifyResult> VerifyPhoneAsync(Guid sessionId, int code)
            {
                // Field order in the body follows the array order: SessionId, then Code.
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("SessionId", sessionId.ToString()),
                    new KeyValuePair<string, string>("Code", code.ToString())
                });

                return await PostAsync<VCodeVerifyResult>("/Patient/VerifyPhone", content, true);
            }

            /// <summary>
            /// Card and password are posted as form fields in the request body, not placed in the
            /// URL.
            /// </summary>
            public static async Task<PatientVerifyPasswordResult> VerifyPasswordAsync(string card, string password)
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("Card", card),
                    new KeyValuePair<string, string>("Password", password)
                });

                return await PostAsync<PatientVerifyPasswordResult>("/Patient/VerifyPassword", content, true);
            }

            /// <summary>
            /// Same two fields as VerifyPasswordAsync, posted to a different path; the reply is a
            /// general MethodResult.
            /// </summary>
            public static async Task<MethodResult> CreateOrUpdatePasswordAsync(string card, string password)
            {
                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("Card", card),
                    new KeyValuePair<string, string>("Password", password)
                });

                return await PostAsync<MethodResult>("/Patient/CreateOrUpdatePassword", content, true);
            }

            /// <summary>
            /// Uses GetAsync rather than the cache path, so every call reaches the network. It
            /// passes showMessages false where the patient posts pass true.
            /// </summary>
            public static async Task<bool?> GetIsPasswordAvailableAsync(string card)
            {
                // The nullable bool is returned as GetAsync produced it; callers must handle a
                // null result as well as true and false.
                return await GetAsync<bool?>("/Patient/GetIsPasswordAvailable?card=" + card, false);
            }

            /// <summary>
            /// In demo mode the path gains ?mode=demo. Otherwise the conditional gives null, and
            /// string concatenation treats null as empty, so the path stays
            /// /Patient/GetConsultations. Cached for two hours with ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<PatientConsultation>>> GetConsultations(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientConsultation>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // The demo test runs at each call, so switching IsDemoMode changes the URL of the
                // next request.
                return await GetFromBestSourceAsync<List<PatientConsultation>>(
                        "/Patient/GetConsultations" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Two hours with StartRefreshOnly, unlike the consultations list, which uses
            /// ClearDataObject for the same lifetime.
            /// </summary>
            public static async Task<DataContainer<List<PatientEmployeeSchedule>>> GetEmployeeSchedules(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientEmployeeSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientEmployeeSchedule>>(
                        "/Patient/GetEmployeeSchedules" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Same settings as GetEmployeeSchedules: two hours, StartRefreshOnly, and the demo
            /// flag appended the same way.
            /// </summary>
            public static async Task<DataContainer<List<PatientDiagnosticSchedule>>> GetDiagnosticSchedules(bool refreshData,
               Action onDownloadStarted = null,
               Action onDownloadEnded = null,
               DataQuery<List<PatientDiagnosticSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientDiagnosticSchedule>>(
                        "/Patient/GetDiagnosticSchedules" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted, 
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Uncached GET with showMessages true. scheduleId already opens the query string, so
            /// the demo flag is joined with an ampersand:
            /// /Patient/RemoveSchedule?scheduleId=&lt;guid&gt;&amp;mode=demo.
            /// </summary>
            public static async Task<MethodResult> RemoveSchedule(Guid scheduleId)
            {
                return await GetAsync<MethodResult>("/Patient/RemoveSchedule?scheduleId=" + scheduleId + (App.User.IsDemoMode ? "&mode=demo" : null), true);
            }

            /// <summary>
            /// Endoscopy list, two hours with ClearDataObject, the lifetime shared by all five
            /// study and analysis lists.
            /// </summary>
            public static async Task<DataContainer<List<PatientEndoscopyStudy>>> GetEndoscopyStudies(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientEndoscopyStudy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientEndoscopyStudy>>(
                        "/Patient/GetEndoscopyStudies" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Histology list, same two-hour ClearDataObject settings and demo suffix.
            /// </summary>
            public static async Task<DataContainer<List<PatientHistologyStudy>>> GetHistologyStudies(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientHistologyStudy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientHistologyStudy>>(
                        "/Patient/GetHistologyStudies" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Lab analysis list, two hours with ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<PatientLabAnalyse>>> GetLabAnalysis(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientLabAnalyse>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientLabAnalyse>>(
                        "/Patient/GetLabAnalysis" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Ray study list, two hours with ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<PatientRayStudy>>> GetRayStudies(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientRayStudy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientRayStudy>>(
                        "/Patient/GetRayStudies" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Func study list, two hours with ClearDataObject.
            /// </summary>
            public static async Task<DataContainer<List<PatientFuncStudy>>> GetFuncStudies(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientFuncStudy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientFuncStudy>>(
                        "/Patient/GetFuncStudies" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
            
            /// <summary>
            /// One hour with StartRefreshOnly, half the lifetime of the study lists.
            /// </summary>
            public static async Task<DataContainer<List<PatientPrescription>>> GetPrescriptions(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientPrescription>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientPrescription>>(
                        "/Patient/GetPrescriptions" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
            
            /// <summary>
            /// Single contract object rather than a list, kept for five minutes with
            /// StartRefreshOnly.
            /// </summary>
            public static async Task<DataContainer<PatientContract>> GetContract(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<PatientContract>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<PatientContract>(
                        "/Patient/GetContract" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
            
            /// <summary>
            /// Twenty minutes with ClearDataObject, shorter than the study lists but still using
            /// the clearing action.
            /// </summary>
            public static async Task<DataContainer<List<PatientPayment>>> GetPayments(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientPayment>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientPayment>>(
                        "/Patient/GetPayments" + (App.User.IsDemoMode ? "?mode=demo" : null),
			            refreshData,
                        TimeSpan.FromMinutes(20),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Cached read with a one-second lifetime and StartRefreshOnly. In demo mode two
            /// made-up entries are then placed at the front of the returned list.
            /// </summary>
            public static async Task<DataContainer<List<PatientAcquiring>>> GetAcquirings(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientAcquiring>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // The awaited container is kept in result so the demo step can change its list
                // before it is returned.
                var result =
                    await GetFromBestSourceAsync<List<PatientAcquiring>>(
                        "/Patient/GetAcquirings" + (App.User.IsDemoMode ? "?mode=demo" : null),
                        refreshData,
                        TimeSpan.FromSeconds(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
                
                // The entries are added after the read completes, to result.Data as returned. The
                // inserts need result and result.Data to be non-null.
                if (App.User.IsDemoMode)
                {
                    // Inserted first at index 0, then pushed to index 1 by the next insert: a
                    // Completed amount of 500 dated one day before the local time of the call.
                    result.Data.Insert(0, new PatientAcquiring()
                    {
                        Date = DateTime.Now.AddDays(-1),
                        Amount = 500,
                        State = PatientAcquiring.PatientAcquiringState.Completed
                    });
                    
                    // Inserted last at index 0, so it ends up first: a New amount of 1000 at the
                    // current local time. With three server entries, the final order is the 1000
                    // entry, the 500 entry, then the three server entries.
                    result.Data.Insert(0, new PatientAcquiring()
                    {
                        Date = DateTime.Now,
                        Amount = 1000,
                        State = PatientAcquiring.PatientAcquiringState.New
                    });
                }

                return result;
            }
			
            /// <summary>
            /// Same one-second, StartRefreshOnly settings as GetAcquirings, but the list is
            /// returned untouched in demo mode.
            /// </summary>
            public static async Task<DataContainer<List<PatientOrder>>> GetOrders(bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<PatientOrder>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<PatientOrder>>(
                    "/Patient/GetOrders" + (App.User.IsDemoMode ? "?mode=demo" : null),
                    refreshData,
                    TimeSpan.FromSeconds(1),
                    CacheExpirationAction.StartRefreshOnly,
                    onDownloadStarted,
                    onDownloadEnded,
                    onCacheRefreshed);
            }
        }

        /// <summary>
        /// Schedule lists for one or more employees, a section, or one or more diagnostics. Every
        /// call caches for five minutes with StartRefreshOnly and sends no size parameters.
        /// </summary>
        public static class Schedules
        {
            /// <summary>
            /// One employee id as the whole query, for example
            /// /Schedules/GetListByEmployee?employeeId=42.
            /// </summary>
            public static async Task<DataContainer<List<EmployeeSchedule>>> GetListByEmployee(int employeeId, bool refreshData, 
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<EmployeeSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<EmployeeSchedule>>(
                        "/Schedules/GetListByEmployee?employeeId=" + employeeId,
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Several employees in one request, with ids joined by commas in the order the
            /// sequence yields them.
            /// </summary>
            public static async Task<DataContainer<List<EmployeeSchedule>>> GetListByEmployees(IEnumerable<int> employeeIds, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<EmployeeSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // {3, 7, 12} gives employeeIds=3,7,12, and an empty sequence gives employeeIds=
                // with nothing after it. String.Join throws ArgumentNullException for a null
                // sequence. The same ids in another order form a different URL.
                return await GetFromBestSourceAsync<List<EmployeeSchedule>>(
                        "/Schedules/GetListByEmployees?employeeIds=" + String.Join(",", employeeIds),
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Schedules for a department section, sent as sectionId, kept for five minutes.
            /// </summary>
            public static async Task<DataContainer<List<EmployeeSchedule>>> GetListByDepartmentSection(int sectionId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<EmployeeSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<EmployeeSchedule>>(
                        "/Schedules/GetListByDepartmentSection?sectionId=" + sectionId,
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Diagnostic schedules for a single diagnostic id, returning DiagnosticSchedule rather
            /// than EmployeeSchedule.
            /// </summary>
            public static async Task<DataContainer<List<DiagnosticSchedule>>> GetListByDiagnostic(int diagnosticId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<DiagnosticSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<DiagnosticSchedule>>(
                        "/Schedules/GetListByDiagnostic?diagnosticId=" + diagnosticId,
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Several diagnostics in one request, joined like GetListByEmployees.
            /// </summary>
            public static async Task<DataContainer<List<DiagnosticSchedule>>> GetListByDiagnostics(IEnumerable<int> diagnosticIds, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<DiagnosticSchedule>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // {2, 5} gives diagnosticIds=2,5. A null sequence makes String.Join throw before
                // any request is built.
                return await GetFromBestSourceAsync<List<DiagnosticSchedule>>(
                        "/Schedules/GetListByDiagnostics?diagnosticIds=" + String.Join(",", diagnosticIds),
                        refreshData,
                        TimeSpan.FromMinutes(5),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Settings for one theme app, looked up by its Guid.
        /// </summary>
        public static class ThemeApp
        {
            /// <summary>
            /// One second with StartRefreshOnly, the same short lifetime as order state, acquirings
            /// and orders.
            /// </summary>
            public static async Task<DataContainer<Settings>> GetAppSettings(Guid appId, bool refreshData, 
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Settings>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                // appId is concatenated in hyphenated lowercase Guid form as the only query
                // parameter.
                return await GetFromBestSourceAsync<Settings>(
                        "/ThemeApp/GetAppSettings?appId=" + appId,
                        refreshData,
                        TimeSpan.FromSeconds(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted, 
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Therapy data: details and images for two days, and the full list and every filtered list
        /// for twelve hours, all with ClearDataObject.
        /// </summary>
        public static class Therapies
        {
            /// <summary>
            /// For therapyId 6, width 250, height 250 and exactSize false:
            /// /Therapies/GetDetails?therapyId=6&amp;width=250&amp;height=250&amp;exactSize=False.
            /// </summary>
            public static async Task<DataContainer<Therapy>> GetDetails(int therapyId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<Therapy>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<Therapy>(
                        "/Therapies/GetDetails?therapyId=" + therapyId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// The full therapy list keeps for twelve hours, as in Operations.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetList(int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetList?width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by department id for twelve hours.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetListByDepartment(int departmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetListByDepartment?departmentId=" + departmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by section id, sent as sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetListByDepartmentSection(int sectionId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetListByDepartmentSection?sectionId=" + sectionId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by disease id, the counterpart of Diseases.GetListByTherapy.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetListByDisease(int diseaseId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetListByDisease?diseaseId=" + diseaseId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by equipment id, the counterpart of Equipments.GetListByTherapy.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetListByEquipment(int equipmentId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetListByEquipment?equipmentId=" + equipmentId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Filtered by theme app Guid in hyphenated form.
            /// </summary>
            public static async Task<DataContainer<List<Therapy>>> GetListByThemeApp(Guid appId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Therapy>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Therapy>>(
                        "/Therapies/GetListByThemeApp?appId=" + appId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromHours(12),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Therapy images, kept for two days.
            /// </summary>
            public static async Task<DataContainer<List<Image>>> GetImages(int therapyId, int width, int height, bool exactSize, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Image>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Image>>(
                        "/Therapies/GetImages?therapyId=" + therapyId + "&width=" + width + "&height=" + height + "&exactSize=" + exactSize,
                        refreshData,
                        TimeSpan.FromDays(2),
                        CacheExpirationAction.ClearDataObject,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Price lists by exam, department, section, employee, operation, diagnostic or therapy.
        /// Every call caches for one hour with StartRefreshOnly and sends at most one id, never a
        /// size.
        /// </summary>
        public static class Prices
        {
            /// <summary>
            /// Fixed path with no parameters; it returns EmployeeExamPrice items rather than Price.
            /// </summary>
            public static async Task<DataContainer<List<EmployeeExamPrice>>> GetListEmployeeExam(bool refreshData,
				Action onDownloadStarted = null,
				Action onDownloadEnded = null,
				DataQuery<List<EmployeeExamPrice>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<EmployeeExamPrice>>(
                        "/Prices/GetListEmployeeExam",
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// For departmentId 3 the path is /Prices/GetListByDepartment?departmentId=3.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByDepartment(int departmentId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByDepartment?departmentId=" + departmentId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Section prices, sent as sectionId.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByDepartmentSection(int sectionId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByDepartmentSection?sectionId=" + sectionId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Prices for one employee id, kept for one hour.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByEmployee(int employeeId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByEmployee?employeeId=" + employeeId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Prices for one operation id, kept for one hour.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByOperation(int operationId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByOperation?operationId=" + operationId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Prices for one diagnostic id, kept for one hour.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByDiagnostic(int diagnosticId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByDiagnostic?diagnosticId=" + diagnosticId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }

            /// <summary>
            /// Prices for one therapy id, kept for one hour.
            /// </summary>
            public static async Task<DataContainer<List<Price>>> GetListByTherapy(int therapyId, bool refreshData,
                Action onDownloadStarted = null,
                Action onDownloadEnded = null,
                DataQuery<List<Price>>.CacheRefreshedDelegate onCacheRefreshed = null)
            {
                return await GetFromBestSourceAsync<List<Price>>(
                        "/Prices/GetListByTherapy?therapyId=" + therapyId,
                        refreshData,
                        TimeSpan.FromHours(1),
                        CacheExpirationAction.StartRefreshOnly,
                        onDownloadStarted,
                        onDownloadEnded,
                        onCacheRefreshed);
            }
        }

        /// <summary>
        /// Signature for a callback that receives an error code and an error message, both as
        /// strings, and returns nothing.
        /// </summary>
        public delegate void MethodResultErrorDelegate(string errorCode, string errorMessage);
    }
}
