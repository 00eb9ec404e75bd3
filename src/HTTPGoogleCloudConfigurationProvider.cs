/*
 * Loads a configuration object of type T, keeps a copy on disk, and replaces it only when its
 * source reports a new generation id. The provider reads the disk cache when it is built. Fetch
 * then compares the cached id with the loader's id; when they differ, it downloads and
 * deserializes the text, stamps the new id on it, writes it to the cache and swaps it in. One
 * loader reads an object's data and metadata URLs over HTTP, and another reads a bundled text
 * asset. The empty provider never loads anything.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;
using Fidelity;
using System.Net.Http;
using UnityEngine.Networking;
using System.IO;

public class ConfigurationProvider<T> : IConfigurationProvider<T>
	where T : ICloudConfiguration, new()
{
	private readonly IAsyncTextLoader textLoader;
	private readonly ILocalPersistentCache localCache;
	private Task<bool> ongoingFetchTask;

	public ConfigurationProvider(IAsyncTextLoader textLoader, ILocalPersistentCache localCache)
	{
		this.textLoader = textLoader;
		this.localCache = localCache;

		string loadedCachedConfig = localCache.Get();
		var deserializedObject = JsonConvert.DeserializeObject<T>(loadedCachedConfig);
		// If the cache holds nothing usable, a fresh T is used, so Cached starts out non-null.
		Cached = deserializedObject != null ? deserializedObject : new T();
	}

	public Task<bool> Fetch()
	{
		// Callers arriving while a fetch runs share its task instead of starting another download.
		// The continuation clears the field once the task finishes, so the next call fetches
		// again.
		if (ongoingFetchTask != null)
		{
			return ongoingFetchTask;
		}

		var newFetchTask = PerformFetch();
		ongoingFetchTask = newFetchTask;

		newFetchTask.ContinueWith(t =>
		{
			ongoingFetchTask = null;
		});

		return newFetchTask;
	}

	private async Task<bool> PerformFetch()
	{
		string cachedId = Cached.GenerationId;
		string currentId = await textLoader.GetGenerationIdAsync();

		// An empty id is what the HTTP loader returns on any failure, so a failed metadata request
		// leaves the cached config in place and reports false.
		if (cachedId == currentId || currentId == string.Empty)
		{
			return false;
		}

		string newJSON = await textLoader.LoadAsync();
		if (newJSON == null)
		{
			return false;
		}

		var deserializedConfig = JsonConvert.DeserializeObject<T>(newJSON);
		if (deserializedConfig == null)
		{
			return false;
		}

		// The id is stamped on the object before saving, so the next comparison sees it as
		// current, even after a restart.
		deserializedConfig.GenerationId = currentId;

		localCache.Update(JsonConvert.SerializeObject(deserializedConfig));
		Cached = deserializedConfig;

		return true;
	}

	public T Cached { get; private set; }
}

public class EmptyConfigurationProvider<T> : IConfigurationProvider<T>
	where T : ICloudConfiguration, new()
{
	public Task<bool> Fetch() => Task.FromResult(true);
	public T Cached { get; } = new T();
}

public class GoogleCloudStorageTextLoader : IAsyncTextLoader
{
	private readonly string dataUri;
	private readonly string metadataUri;
	private readonly HttpClient client;

	public GoogleCloudStorageTextLoader(string dataUri, string metadataUri)
	{
		this.dataUri = dataUri;
		this.metadataUri = metadataUri;
		this.client = new HttpClient();
	}

	public async Task<string> LoadAsync()
	{
		try
		{
			HttpResponseMessage request = await client.GetAsync(dataUri);

			if (!request.IsSuccessStatusCode)
			{
				return null;
			}

			return await request.Content.ReadAsStringAsync();
		}
		catch (Exception)
		{
			return null;
		}
	}

	public async Task<string> GetGenerationIdAsync()
	{
		try
		{
			HttpResponseMessage request = await client.GetAsync(metadataUri);

			if (!request.IsSuccessStatusCode)
			{
				return string.Empty;
			}

			var downloadedText = await request.Content.ReadAsStringAsync();

			var metadata = JsonConvert.DeserializeObject<GoogleCloudStorageFileMetadata>(downloadedText);

			if (metadata == null)
			{
				return string.Empty;
			}

			// Combines both counters. For example, Generation 5 and Metageneration 2 give "5_2",
			// so a content change and a metadata change each produce a new id.
			return $"{metadata.Generation}_{metadata.Metageneration}";
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}

	private class GoogleCloudStorageFileMetadata
	{
		public long Generation { get; set; }
		public long Metageneration { get; set; }
	}
}

public class LocalResourceTextLoader : IAsyncTextLoader
{
	private readonly string resourcePath;

	public LocalResourceTextLoader(string resourcePath)
	{
		this.resourcePath = resourcePath;
	}

	public async Task<string> LoadAsync()
	{
		var tcs = new TaskCompletionSource<TextAsset>();
		var request = Resources.LoadAsync<TextAsset>(resourcePath);
		// Bridges Unity's completion callback to a task. A missing asset, or one that is not a
		// TextAsset, yields null.
		request.completed += (op) =>
		{
			tcs.SetResult(request.asset as TextAsset);
		};

		var textAsset = await tcs.Task;
		if (textAsset == null)
		{
			return null;
		}

		return textAsset.text;
	}

	/// <summary>
	/// Because the id is fixed, a provider loads this asset only until an object stamped "1_1" is
	/// cached. After that, fetches return false.
	/// </summary>
	public Task<string> GetGenerationIdAsync() => Task.FromResult("1_1");
}

public class LocalStoragePersistentCache : ILocalPersistentCache
{
	private readonly string path;

	public LocalStoragePersistentCache(string path)
	{
		this.path = path;
	}

	public string Get()
	{
		// A missing file reads as an empty string rather than throwing.
		if (!File.Exists(path))
		{
			return string.Empty;
		}

		return File.ReadAllText(path);
	}

	public void Update(string data)
	{
		File.WriteAllText(path, data);
	}
}
