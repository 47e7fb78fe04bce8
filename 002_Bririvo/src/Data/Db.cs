/*
 * Stores cached payloads and shopping-cart items in a local SQLite file at the path given to the
 * constructor. Init creates both tables at construction. Every later method opens its own async
 * connection to the same path. Cached entries whose key contains "/patient/" are purged on each
 * login and logout through the subscribed authentication events. Cart items are keyed by their
 * Type and Id and read back in the order they were first added.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bririvo.Data
{
	public class Db
	{
		readonly string _path;

		public Db(string path)
		{
			_path = path;

			// Handlers are attached per Db instance, so each login or logout runs one purge for
			// every Db constructed.
			Bririvo.Security.AuthenticationService.OnLoggedIn += async () => await ClearPatientCacheAsync();
			Bririvo.Security.AuthenticationService.OnLoggedOut += async () => await ClearPatientCacheAsync();

			Init();
		}

		#region кэширование

		public async Task<CacheObject> GetCacheObjectAsync(string key)
		{
			// The second argument tells sqlite-net to store DateTime values as ticks; every
			// connection here passes the same value.
			var db = new SQLiteAsyncConnection(_path, true);
			return await db.Table<CacheObject>().Where(o => o.Key == key).FirstOrDefaultAsync();
		}

		public async Task SaveCacheObjectAsync(CacheObject obj)
		{
			var db = new SQLiteAsyncConnection(_path, true);
			// Key is the primary key, so saving an existing key overwrites that row.
			await db.InsertOrReplaceAsync(obj);
		}

		public async Task DeleteCacheObjectAsync(string key)
		{
			var db = new SQLiteAsyncConnection(_path, true);
			// A missing key leaves obj null and the call does nothing.
			var obj = await GetCacheObjectAsync(key);
			if (obj != null)
				await db.DeleteAsync(obj);
		}

		public async Task ClearPatientCacheAsync()
		{
			var db = new SQLiteAsyncConnection(_path, true);
			// ToLower makes the match case-insensitive, so a key like "api/Patient/5" is removed.
			// Matching rows are deleted one at a time.
			var list = await db.Table<CacheObject>().Where(o => o.Key.ToLower().Contains("/patient/")).ToListAsync();
			foreach (var i in list)
				await db.DeleteAsync(i);
		}

		public class CacheObject
		{
			[PrimaryKey]
			public string Key { get; set; }
			public byte[] Data { get; set; }
			public DateTime CreationDate { get; set; }
			public string Hash { get; set; }
		}

		#endregion кэширование

		#region корзина

		public async Task<List<CartItem>> GetCartItemsAsync()
		{
			var db = new SQLiteAsyncConnection(_path, true);
			return await db.Table<CartItem>().OrderBy(o => o.Added).ToListAsync();
		}

		public async Task SaveToCartAsync(CartItem obj)
		{
			// Added is stamped only when unset, so re-saving an item keeps its place in
			// GetCartItemsAsync's ordering.
			if (obj.Added == DateTime.MinValue)
				obj.Added = DateTime.Now;

			var db = new SQLiteAsyncConnection(_path, true);
			await db.InsertOrReplaceAsync(obj);
		}

		public async Task DeleteFromCartAsync(CartItem obj)
		{
			var db = new SQLiteAsyncConnection(_path, true);
			await db.DeleteAsync(obj);
		}

		public async Task ClearCartAsync()
		{
			var db = new SQLiteAsyncConnection(_path, true);
			// Dropping and recreating the table empties the cart in two statements instead of
			// deleting rows one by one.
			await db.DropTableAsync<CartItem>();
			await db.CreateTableAsync<CartItem>();
		}

		public class CartItem : INotifyPropertyChanged
		{
			string _key;

			[PrimaryKey]
			public string Key
			{
				get
				{
					// The key is built once and then kept. For example, Type "Employee" with Id 7
					// gives "Employee_7". Changing Type or Id later does not change the key. A
					// null Type or an Id of 0 throws when the key is built.
					if (_key == null)
					{
						if (Type == null || Id == 0)
							throw new ArgumentException("Необходимо указать Type и Id");

						_key = $"{Type}_{Id}";
					}
					return _key;
				}
				set
				{
					_key = value;
				}
			}
			public string Type { get; set; }
			public int Id { get; set; }
			public string Title { get; set; }
			public string Subtitle { get; set; }
			public string ImageUrl { get; set; }
			public DateTime? Date { get; set; }
			public TimeSpan? FromTime { get; set; }
			public TimeSpan? ToTime { get; set; }
			public DateTime Added { get; set; }

			//не сохраняется в базу
			List<CartItemTime> _times;
			/// <summary>
			/// Not stored in the table. Assigning it raises PropertyChanged for bindings.
			/// </summary>
			[Ignore]
			public List<CartItemTime> Times
			{
				get
				{
					return _times;
				}
				set
				{
					_times = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Times)));
				}
			}

			/// <summary>
			/// Clears the chosen date and time range and leaves the item's identity untouched.
			/// </summary>
			public void ResetDateTime()
			{
				Date = default(DateTime?);
				FromTime = default(TimeSpan?);
				ToTime = default(TimeSpan?);
			}

			public event PropertyChangedEventHandler PropertyChanged;
		}

		public class CartItemTypes
		{
			/// <summary>
			/// Each constant's value equals its own name.
			/// </summary>
			public const string Employee = nameof(Employee);
			public const string Diagnostic = nameof(Diagnostic);
		}

		public class CartItemTime : INotifyPropertyChanged
		{
			public TimeSpan FromTime { get; set; }
			public TimeSpan ToTime { get; set; }
			public bool IsAvailable { get; set; }

			bool _isLocked;
			public bool IsLocked
			{
				get
				{
					return _isLocked;
				}
				set
				{
					_isLocked = value;
					// Only IsLocked raises change notifications. FromTime, ToTime and IsAvailable
					// do not.
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLocked)));
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;
		}

		#endregion корзина

		void Init()
		{
			var db = new SQLiteConnection(_path, true);
			db.CreateTable<CacheObject>();
			db.CreateTable<CartItem>();
			db.Dispose();
		}
	}
}
