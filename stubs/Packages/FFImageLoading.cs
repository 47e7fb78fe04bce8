// Stand-in for the FFImageLoading packages (Xamarin.FFImageLoading, .Forms, .Svg.Forms,
// .Transformations), which no registry here serves. Only the members the app calls.
// Nothing is drawn or downloaded: the views just hold their sources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    /// <summary>An image transformation; the stand-in applies none.</summary>
    public interface ITransformation
    {
    }

    /// <summary>A load request built by <see cref="ImageService.LoadUrl"/>.</summary>
    public class TaskParameter
    {
        internal readonly List<Action> SuccessActions = new List<Action>();

        public TaskParameter(string url)
        {
            Url = url;
        }

        public string Url { get; }

        public TaskParameter Success(Action action)
        {
            SuccessActions.Add(action);
            return this;
        }

        /// <summary>Nothing is fetched here, so no download fails and the action is never called.</summary>
        public TaskParameter Error(Action<Exception> action)
        {
            return this;
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Configuration Config { get; } = new Configuration();

        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null)
        {
            return new TaskParameter(url);
        }
    }

    public class Configuration
    {
        public MD5Helper MD5Helper { get; } = new MD5Helper();

        public DiskCache DiskCache { get; } = new DiskCache();
    }

    public class MD5Helper
    {
        public string MD5(string input)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in md5.ComputeHash(Encoding.UTF8.GetBytes(input)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }

    public class DiskCache
    {
        /// <summary>Where the cache would keep the file of this key (nothing is written there).</summary>
        public Task<string> GetFilePathAsync(string key)
        {
            return Task.FromResult(Path.Combine(Path.GetTempPath(), "FFImageLoading", key));
        }
    }

    public static class TaskParameterExtensions
    {
        /// <summary>
        /// Nothing is fetched (no network here): the image counts as cached at once and the
        /// Success callbacks run synchronously.
        /// </summary>
        public static void Preload(this TaskParameter parameters)
        {
            foreach (var action in parameters.SuccessActions)
                action();
        }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public ImageSource LoadingPlaceholder { get; set; }

        public Aspect Aspect { get; set; }

        public bool? FadeAnimationEnabled { get; set; }

        /// <summary>A new list for each image.</summary>
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }

    /// <summary>An SVG from an embedded resource or a URI; it is never rasterised here.</summary>
    public class SvgImageSource : ImageSource
    {
        public string Resource { get; private set; }

        public Assembly Assembly { get; private set; }

        public Uri Uri { get; private set; }

        /// <summary>A null assembly means the calling one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SvgImageSource FromResource(string resource, Assembly sourceAssembly = null, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
        {
            return new SvgImageSource { Resource = resource, Assembly = sourceAssembly ?? Assembly.GetCallingAssembly() };
        }

        public static SvgImageSource FromUri(Uri uri, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
        {
            return new SvgImageSource { Uri = uri };
        }
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }

    [Flags]
    public enum CornerTransformType
    {
        TopLeftCut = 0x01,
        TopRightCut = 0x02,
        BottomLeftCut = 0x04,
        BottomRightCut = 0x08,
        AllCut = 0x0F,
        TopLeftRounded = 0x10,
        TopRightRounded = 0x20,
        BottomLeftRounded = 0x40,
        BottomRightRounded = 0x80,
        AllRounded = 0xF0,
    }

    public class CornersTransformation : ITransformation
    {
        public CornersTransformation(double cornersSize, CornerTransformType cornersTransformType)
        {
            CornersSize = cornersSize;
            CornersTransformType = cornersTransformType;
        }

        public double CornersSize { get; set; }

        public CornerTransformType CornersTransformType { get; set; }
    }
}
