// Stand-in for Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement): loads by address through Resources, as handles already completed.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
	public interface IResourceLocation
	{
		string InternalId { get; }
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None = 0,
		Succeeded = 1,
		Failed = 2
	}

	internal sealed class AddressableOperation
	{
		public object result;
		public AsyncOperationStatus status;
		public Exception exception;
		public bool released;
	}

	// Every load finishes at once: Completed runs as it is subscribed.
	public struct AsyncOperationHandle<TObject>
	{
		internal AddressableOperation op;

		public TObject Result => op != null && op.result is TObject value ? value : default;
		public AsyncOperationStatus Status => op != null ? op.status : AsyncOperationStatus.None;
		public TObject WaitForCompletion() => Result;

		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add => value?.Invoke(this);
			remove
			{
			}
		}
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		private sealed class Location : IResourceLocation
		{
			public string InternalId { get; set; }
		}

		private static AsyncOperationHandle<T> Done<T>(object result, string error)
		{
			AddressableOperation op = new AddressableOperation
			{
				result = result,
				status = error == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed,
				exception = error == null ? null : new InvalidKeyException(error)
			};
			if (error != null)
			{
				Debug.LogError(error);
			}
			return new AsyncOperationHandle<T> { op = op };
		}

		// The address is the asset's path under Resources.
		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
		{
			string address = key is IResourceLocation location ? location.InternalId : key?.ToString();
			object asset = address == null ? null : Resources.Load(address, typeof(TObject));
			return Done<TObject>(asset, asset is TObject ? null : $"No asset of type {typeof(TObject).Name} at the address '{address}'.");
		}

		// A label names a folder under Resources: its locations are the files in it.
		public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key)
		{
			List<IResourceLocation> locations = new List<IResourceLocation>();
			string label = key?.ToString() ?? string.Empty;
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources", label);
			if (Directory.Exists(folder))
			{
				List<string> files = new List<string>(Directory.GetFiles(folder));
				files.Sort(StringComparer.Ordinal);
				foreach (string file in files)
				{
					string address = label + "/" + Path.GetFileNameWithoutExtension(file);
					locations.Add(new Location { InternalId = address });
				}
			}
			return Done<IList<IResourceLocation>>(locations, null);
		}

		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(IList<IResourceLocation> locations, Action<TObject> callback)
		{
			List<TObject> assets = new List<TObject>();
			foreach (IResourceLocation location in locations ?? new List<IResourceLocation>())
			{
				if (Resources.Load(location.InternalId, typeof(TObject)) is TObject asset)
				{
					assets.Add(asset);
					callback?.Invoke(asset);
				}
			}
			return Done<IList<TObject>>(assets, null);
		}

		/// <summary>
		/// Release only flags the operation, so the handle's Result and Status still read as
		/// before. In Addressables a released handle becomes invalid and throws when it is read.
		/// </summary>
		public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
		{
			if (handle.op != null)
			{
				handle.op.released = true;
			}
		}
	}

	public class InvalidKeyException : Exception
	{
		public InvalidKeyException(string message) : base(message)
		{
		}
	}
}
