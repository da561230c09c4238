using System;
using System.IO;
using System.Runtime.Caching;

namespace FileJugglerCore
{
	public class FileInformationCacheItem
	{
		public FileInformationCacheItem(object content, DateTime fileModificationDate)
		{
			Content = content;
			Created = DateTime.Now;
			FileModificationDate = fileModificationDate;
		}

		public DateTime Created { get; }
		public DateTime FileModificationDate { get; }

		public object Content { get; }
	}


	/// <summary>
	/// The idea is to cache depending on the date of the full file path.
	/// If the cached information no longer matches the file, no cached item is reported; if it is still valid, it is returned.
	/// </summary>
	public class FileInformationCache<T>
	{
		private readonly string cacheItemTypeKey;
		private bool hasCachedItem;
		private T cachedItem;

		public FileInformationCache(FileInfo fileInfo, string cacheItemTypeKey)
		{
			hasCachedItem = false;
			this.cacheItemTypeKey = cacheItemTypeKey;
			FileInfo = fileInfo;
		}

		private FileInfo FileInfo { get; set; }

		/// <summary>
		/// The type key prefix keeps different kinds of cached data for the same path apart in the
		/// shared default cache.
		/// </summary>
		private string CacheKey => cacheItemTypeKey + FileInfo.FullName;

		public bool HasCachedItem
		{
			get
			{
				GetCachedItem();
				return hasCachedItem;
			}
		}

		public T CachedItem
		{
			get
			{
				GetCachedItem();
				return cachedItem;
			}
		}

		private void GetCachedItem()
		{
			// Reset first so an exception or a mismatch always reports no cached item.
			hasCachedItem = false;
			try
			{
				// A new FileInfo is built because the stored one caches its timestamps and would
				// miss later writes.
				var file = new FileInfo(FileInfo.FullName);
				//Determine if cache exists
				var cacheItem = MemoryCache.Default.GetCacheItem
					(CacheKey);
				if (cacheItem?.Value is FileInformationCacheItem cachedObj)
				{
					//cache entry exists, so determine if the cached information is still valid for this file
					if (cachedObj.Created > file.LastWriteTime &&
						cachedObj.FileModificationDate == file.LastWriteTime &&
						cachedObj.Content is T item)
					{
						hasCachedItem = true;
						cachedItem = item;
					}
				}
			}
			catch
			{
			}
		}

		public void SetCache(T content, DateTime fileModificationDate)
		{
			var cachePolicy = new CacheItemPolicy();
			// An entry is dropped after ten minutes without access.
			cachePolicy.SlidingExpiration = TimeSpan.FromMinutes(10);
			var cachedItem = new FileInformationCacheItem(content, fileModificationDate);
			var cache = new System.Runtime.Caching.CacheItem(CacheKey, cachedItem);
			MemoryCache.Default.Set(cache, cachePolicy);
		}
	}
}
