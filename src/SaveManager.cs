/*
 * Keeps an in-memory key-value store of game data and persists it on a background thread, both to
 * an encrypted local file and, when a callback reports cloud support, to a Google Play Games saved
 * game. Public methods change the shared saveData dictionary under threadLock, set request flags
 * and pulse the lock. ThreadMain wakes, copies and clears those flags, then runs ThreadSave and
 * ThreadLoad, which raise the start and complete events. Values pass through the
 * ISerializableConverter list on Set and are converted back on Get. Initialize must come before
 * every other call, and no load happens until Load, LoadLocal or LoadCloud is called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveManager
{
	/// <summary>
	/// Used both as the file name under persistentDataPath and as the name of the cloud saved game,
	/// so the two stores always share one name.
	/// </summary>
	private const string SAVE_DATA_FILE = "SaveData";
	/// <summary>
	/// Key size in bits: keysize / 8 gives the 32-byte key requested from Rfc2898DeriveBytes in
	/// Encrypt and Decrypt.
	/// </summary>
	private const int keysize = 256;

	/// <summary>
	/// Default converter, registered in the static constructor. Set calls CanConvert and then
	/// ToSerializableObject, and Get calls IsSerializedObject and then FromSerializableObject, so
	/// each pair of checks must accept exactly the types its matching conversion handles.
	/// </summary>
	private class UnityObjectSerializableConverter : ISerializableConverter
	{
		public bool CanConvert(object source)
		{
			if (source != null)
			{
				if (source is Vector2)
				{
					return true;	
				}
				if (source is Vector3)
				{
					return true;	
				}
				if (source is Quaternion)
				{
					return true;	
				}	
			}
			return false;
		}
		public bool IsSerializedObject(object serializedObject)
		{
			if (serializedObject != null)
			{
				if (serializedObject is SerializedVector2)
				{
					return true;
				}
				if (serializedObject is SerializedVector3)
				{
					return true;
				}
				if (serializedObject is SerializedQuaternion)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Returns null for unsupported input. Set then holds a null value, which it treats as a
		/// removal of the key.
		/// </summary>
		public object ToSerializableObject(object source)
		{
			if (source != null)
			{
				if (source is Vector2)
				{
					return new SerializedVector2((Vector2)source);
				}
				if (source is Vector3)
				{
					return new SerializedVector3((Vector3)source);
				}
				if (source is Quaternion)
				{
					return new SerializedQuaternion((Quaternion)source);
				}	
			}
			return null;
		}
		public object FromSerializableObject(object serializedObject)
		{
			if (serializedObject != null)
			{
				if (serializedObject is SerializedVector2)
				{
					return ((SerializedVector2)serializedObject).GetVector2();
				}
				if (serializedObject is SerializedVector3)
				{
					return ((SerializedVector3)serializedObject).GetVector3();
				}
				if (serializedObject is SerializedQuaternion)
				{
					return ((SerializedQuaternion)serializedObject).GetQuaternion();
				}
			}
			return null;
		}
	}
	/// <summary>
	/// Holds the vector's components as plain float fields on a [Serializable] class, so
	/// BinaryFormatter can write it inside the saved dictionary.
	/// </summary>
	[Serializable]
	class SerializedVector2
	{
		private float x;
		private float y;
		public SerializedVector2()
		{

		}
		public SerializedVector2(Vector2 v)
		{
			x = v.x;
			y = v.y;
		}
		public Vector2 GetVector2()
		{
			return new Vector2(x, y);
		}
	}
	[Serializable]
	class SerializedVector3
	{
		private float x;
		private float y;
		private float z;
		public SerializedVector3()
		{

		}
		public SerializedVector3(Vector3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}
		public Vector3 GetVector3()
		{
			return new Vector3(x, y, z);
		}
	}
	[Serializable]
	class SerializedQuaternion
	{
		private float x;
		private float y;
		private float z;
		private float w;
		public SerializedQuaternion()
		{

		}
		public SerializedQuaternion(Quaternion q)
		{
			x = q.x;
			y = q.y;
			z = q.z;
			w = q.w;
		}
		public Quaternion GetQuaternion()
		{
			return new Quaternion(x, y, z, w);
		}
	}
	/// <summary>
	/// One stored entry. localOnly entries go to the local file but are left out of the cloud
	/// dictionary in ThreadSave.
	/// </summary>
	[Serializable]
	private class SaveData
	{
		public object data;
		public bool localOnly;

		public SaveData() {}
		public SaveData(object data, bool localOnly) 
		{
			this.data = data;
			this.localOnly = localOnly;
		}
	}
	
	/// <summary>
	/// Dictionary subclass used as the root object that BinaryFormatter writes. The (info, context)
	/// constructor is needed because Dictionary deserializes through ISerializable, which calls
	/// this constructor on the derived type. The keys and values lists are filled only by Unity's
	/// serialization callbacks.
	/// </summary>
	[Serializable]
	private class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver 
	{
		[SerializeField]
		private List<TKey> keys = new List<TKey>();
		
		[SerializeField]
		private List<TValue> values = new List<TValue>();
		
		public SerializableDictionary() : base() { }
		
		public SerializableDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context) { }

		public void OnBeforeSerialize() 
		{
			// Rebuilds the parallel lists from scratch each time, so entries removed since the
			// last callback don't linger.
			keys.Clear();
			values.Clear();
			if (typeof(TKey).IsSubclassOf(typeof(UnityEngine.Object)) || typeof(TKey) == typeof(UnityEngine.Object))
			{
				foreach(KeyValuePair<TKey, TValue> pair in this)
				{
					if (pair.Key != null)
					{
						keys.Add(pair.Key);
						values.Add(pair.Value);
					}
				}
			}
			else
			{
				foreach(KeyValuePair<TKey, TValue> pair in this)
				{
					keys.Add(pair.Key);
					values.Add(pair.Value);
				}
			}
		}
		
		public void OnAfterDeserialize() 
		{
			this.Clear();
			
			// The lists must pair up index by index. For example, 3 keys and 2 values throws,
			// instead of silently dropping a pair.
			if(keys.Count != values.Count)
			{
				throw new System.Exception(string.Format("there are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", keys.Count, values.Count));
			}
				
			for(int i = 0; i < keys.Count; i++)
			{
				// Add throws if the lists hold the same key twice.
				this.Add(keys[i], values[i]);	
			}
		}
	}

	//SaveManager uses static because it needs to be completely independent of the scene

	private static byte[] saltBytes = null;
	/// <summary>
	/// The password is never stored whole: each save and load XORs p1[i] with p2[i] for i below
	/// p1.Length and reads the result as ASCII.
	/// </summary>
	private static byte[] p1 = null;
	private static byte[] p2 = null;

	/// <summary>
	/// Guards every public method. Calls made while this is false log an error and return a
	/// default.
	/// </summary>
	private static bool initialized = false;

	/// <summary>
	/// Guards saveData, the request flags and requestSaveTotalPlayTimeMS. Monitor.Wait and PulseAll
	/// on this object are how public calls wake ThreadMain.
	/// </summary>
	private static object threadLock = new object();
	private static Thread thread = null;

	//Save data structures
	private static Dictionary<string, SaveData> saveData = new Dictionary<string, SaveData>();
	/// <summary>
	/// Marks keys whose latest value came from the cloud. Only ThreadLoad writes it, always to
	/// true, and a later local-file load won't overwrite those keys.
	/// </summary>
	private static Dictionary<string, bool> lastUpdateWasFromCloud = new Dictionary<string, bool>();
	/// <summary>
	/// Each flag becomes true after a load attempt completes, finds no file, or finds no cloud
	/// support. ThreadSave writes a store only once its flag is set; before that it reports success
	/// without writing, so an unloaded store can't replace existing data.
	/// </summary>
	private static bool localLoaded = false;
	private static bool cloudLoaded = false;

	//Internal threaded properties
	private static string saveDataPath;
	private static List<ISerializableConverter> serializableConverters = new List<ISerializableConverter>();
	/// <summary>
	/// When false, Set only changes memory, while Remove, RemoveAll and Save still request a write.
	/// It is read and written without threadLock.
	/// </summary>
	private static bool saveImmediateEnabled = true;
	private static bool requestShutdown = false;
	private static bool requestSave = false;
	private static bool requestLoad = false;
	private static bool requestCloudLoad = false;
	/// <summary>
	/// Cover image and description for the cloud saved game. They are set from the caller's thread
	/// without a lock and read by ThreadSave when it commits.
	/// </summary>
	private static byte[] saveGameTexture = null;
	private static string saveGameDescription = null;
	/// <summary>
	/// Each request overwrites this value, so when several requests coalesce into one save, the
	/// last play time wins.
	/// </summary>
	private static long requestSaveTotalPlayTimeMS = 0L;
	/// <summary>
	/// Guards the gpg* fields. The cloud callbacks set a completion flag and pulse this lock, and
	/// the worker thread waits on it.
	/// </summary>
	private static object gpgLock = new object();
	private static byte[] gpgData = null;
	private static GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata gpgSaveGame = null;
	/// <summary>
	/// Each completion flag is reset to false under gpgLock just before its cloud call starts and
	/// set to true by the matching callback, whether the call succeeded or failed.
	/// </summary>
	private static bool gpgSaveGameOpenComplete = false;
	private static bool gpgSaveGameReadComplete = false;
	private static bool gpgSaveGameWriteComplete = false;

	/// <summary>
	/// Registering here puts the default converter first in the list. AddSerializableConverter only
	/// appends, and the first converter that matches wins.
	/// </summary>
	static SaveManager()
	{
		//Set the default serializable converters
		serializableConverters.Add(new UnityObjectSerializableConverter());
	}
	
	//---------------------------------------------------------------------------

	public delegate bool TryGetOldSave(string key, Type type, out object value);
	
	/// <summary>
	/// The start and complete events are raised from the worker thread inside ThreadMain, not from
	/// the thread that made the request.
	/// </summary>
	public static event Action onSaveStart;
	public static event Action<SaveLoadResult> onSaveComplete;
	public static event Action onLoadStart;
	public static event Action<SaveLoadResult> onLoadComplete;
	
	/// <summary>
	/// onRequestTotalPlayTimeMS is called only when a play time is negative; -1 is the default.
	/// onRequestCloudSupport is called on the worker thread at the start of every save and load.
	/// </summary>
	public static event Func<long> onRequestTotalPlayTimeMS;
	public static event Func<bool> onRequestCloudSupport;
	
	public static event TryGetOldSave onTryGetOldSave;

	//---------------------------------------------------------------------------
	
	public enum SaveLoadResult
	{
		//Nothing happened
		NoOp = 0,
		
		//Both request was successful
		SuccessAll,
		
		//Local request successful
		SuccessLocal,
		
		//Cloud request successful
		SuccessCloud,
		
		//Both save failed
		FailureAll,
		
		//Only local save failed
		FailureLocal,
		
		//Only cloud save failed
		FailureCloud,
		
		//Local save success, but cloud failed
		SuccessLocalFailCloud,
		
		//local save failed, but cloud succeeded
		FailLocalSuccessCloud
	}
	
	/// <summary>
	/// Converters must be symmetric: FromSerializableObject(ToSerializableObject(x)) should give
	/// back an equal value, and IsSerializedObject must recognise what ToSerializableObject
	/// produces.
	/// </summary>
	public interface ISerializableConverter
	{
		bool CanConvert(object source);
		bool IsSerializedObject(object serializedObject);
		object ToSerializableObject(object source);
		object FromSerializableObject(object serializedObject);
	}
	
	//---------------------------------------------------------------------------
	// PUBLIC
	//---------------------------------------------------------------------------

	public static void Initialize(byte[] salt, byte[] password1, byte[] password2)
	{	
		// Runs once until Shutdown. A second call is ignored entirely, including any new salt or
		// passwords.
		if (!initialized)
		{
			initialized = true;
			// Only saveData and some request flags are reset here. localLoaded, cloudLoaded,
			// requestCloudLoad and lastUpdateWasFromCloud keep their values across Shutdown and
			// Initialize.
			saveData.Clear();
			saveDataPath = Path.Combine(Application.persistentDataPath, SAVE_DATA_FILE);
			requestShutdown = false;
			requestSave = false;
			requestLoad = false;
			
			saltBytes = salt;
			p1 = password1;
			p2 = password2;
			
			// The thread starts before the arguments are checked. Null or mismatched keys are only
			// logged, and any failure shows up later inside the caught save and load paths.
			thread = new Thread(ThreadMain);
			thread.Start();
			
			if (saltBytes == null)
			{
				Debug.LogError("SaveManager salt is null!");	
			}
			if (p1 == null || p2 == null)
			{
				Debug.LogError("SaveManager password is null!");	
			}
			if (p1 != null && p2 != null)
			{
				if (p1.Length != p2.Length)
				{
					Debug.LogError("SaveManager password lengths don't match!");
				}
			}
		}
	}
	
	public static void Shutdown()
	{
		if (!initialized)
		{
			return;
		}
		
		// Cleared first so that public calls fail fast while the worker drains. The thread is not
		// joined, so a save already in progress runs on.
		initialized = false;
		
		lock (threadLock)
		{
			requestShutdown = true;
			// ThreadMain runs a pending save before it checks shutdown, so data set just before
			// Shutdown is still written, but a pending load is dropped.
			Monitor.PulseAll(threadLock);
		}
		lock(gpgLock)
		{
			// Wakes any wait for a cloud callback, so that loop can see requestShutdown and give
			// up.
			Monitor.PulseAll(gpgLock);
		}
		thread = null;
	}

	/// <summary>
	/// The overloads pass -1 for play time, meaning "ask onRequestTotalPlayTimeMS", and false for
	/// localOnly, meaning the entry is included in the cloud save.
	/// </summary>
	public static void Set<T>(string key, T value)
	{
		Set(key, (object)value, false);
	}

	public static void Set<T>(string key, T value, long totalPlayTimeMS)
	{
		Set(key, (object)value, totalPlayTimeMS, false);
	}
	
	public static void Set<T>(string key, T value, bool localOnly)
	{
		Set(key, (object)value, -1L, localOnly);
	}
	
	public static void Set<T>(string key, T value, long totalPlayTimeMS, bool localOnly)
	{
		Set(key, (object)value, totalPlayTimeMS, localOnly);
	}
	
	public static void Set(string key, System.Object value)
	{
		Set(key, value, false);
	}
	
	public static void Set(string key, System.Object value, bool localOnly)
	{
		Set(key, value, -1L, localOnly);
	}

	public static void Set(string key, System.Object value, long totalPlayTimeMS)
	{
		Set(key, value, totalPlayTimeMS, false);
	}
	
	/// <summary>
	/// A null value removes the key. A non-null value is converted, checked for serializability,
	/// stored, and a save is requested if saving immediately is enabled.
	/// </summary>
	public static void Set(string key, System.Object value, long totalPlayTimeMS, bool localOnly)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		bool saveable = true;
		bool updated = false;
		
		//Check to see if the key is valid
		if (string.IsNullOrEmpty(key))
		{
			//Return since we can't map our value to an invalid key
			return;
		}

		//and now save the actual data		
		//Check to see if the value is null, which means we should remove it
		if (value != null)
		{
			bool serializable = false;
			// The first converter whose CanConvert returns true replaces the value. If the
			// converted type isn't marked serializable, that is only logged and the value is still
			// stored.
			for (int x = 0; x < serializableConverters.Count; ++x)
			{
				if (serializableConverters[x].CanConvert(value))
				{
					serializable = true;
					value = serializableConverters[x].ToSerializableObject(value);
					if (value != null)
					{
						if (!value.GetType().IsSerializable)
						{
							Debug.Log("Converted serializable type [" + value.GetType().ToString() + "] isn't marked serializable!");
						}
					}
					break;
				}
			}
			//If not serializable, save this off for error logging
			if (!serializable)
			{
				// Without a converter, the value's runtime type must itself be marked
				// serializable. This checks only the top-level type, not what it contains.
				if (!value.GetType().IsSerializable)
				{
					saveable = false;
				}
			}
		}
		
		if (saveable)
		{
			//Request Total Play Time if we're saving and don't have a play time specified
			if (totalPlayTimeMS < 0 && onRequestTotalPlayTimeMS != null)
			{
				totalPlayTimeMS = onRequestTotalPlayTimeMS();
			}

			//If the value is still negative, then just set it to zero
			if (totalPlayTimeMS < 0L)
			{
				totalPlayTimeMS = 0L;
			}
			
			lock (threadLock)
			{
				if (value == null)
				{
					// Removing a key that isn't present leaves updated false, so no save is
					// requested.
					if (saveData.ContainsKey(key))
					{
						saveData.Remove(key);
						updated = true;
					}
				}
				else
				{
					if (saveData.ContainsKey(key))
					{
						// The existing entry is changed in place. This is fine because ThreadSave
						// copies every entry into a new SaveData before writing.
						SaveData sd = saveData[key];
						sd.data = value;
						sd.localOnly = localOnly;
					}
					else
					{
						saveData.Add(key, new SaveData(value, localOnly));	
					}
					updated = true;
				}

				if (updated && saveImmediateEnabled)
				{
					// Several Set calls made before the worker wakes merge into one save that uses
					// the last play time.
					requestSave = true;
					requestSaveTotalPlayTimeMS = totalPlayTimeMS;
					Monitor.PulseAll(threadLock);
				}
			}
		}
		else
		{
			Debug.Log("Cannot save [" + key + "] because type [" + (value != null ? value.GetType().ToString() : "null") + "] is not serializable");
		}
	}
	
	/// <summary>
	/// Returns the value converted back, with no type check. A default is returned only for a
	/// missing key or when a conversion gives null.
	/// </summary>
	public static System.Object GetRaw(string key)
	{
		return GetRaw(key, null);
	}
	
	public static System.Object GetRaw(string key, System.Object defaultValue)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return defaultValue;
		}
		
		System.Object loadValue = null;
		
		if (!string.IsNullOrEmpty(key))
		{
			lock (threadLock)
			{
				if (saveData.ContainsKey(key))
				{
					loadValue = saveData[key].data;
				}
			}
		
			if (loadValue != null)
			{
				for (int x = 0; x < serializableConverters.Count; ++x)
				{
					if (serializableConverters[x].IsSerializedObject(loadValue))
					{
						loadValue = serializableConverters[x].FromSerializableObject(loadValue);
						if (loadValue == null)
						{
							loadValue = defaultValue;
						}
						break;
					}
				}
			}
			else
			{
				loadValue = defaultValue;
			}
		}
		else
		{
			loadValue = defaultValue;
		}
		
		return loadValue;
	}

	public static T Get<T>(string key)
	{
		return Get(key, default(T));
	}

	/// <summary>
	/// The lock is held only to read the entry. The old-save hook and the converters run outside
	/// it.
	/// </summary>
	public static T Get<T>(string key, T defaultValue)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return defaultValue;
		}
		
		T loadValue = defaultValue;

		if (!string.IsNullOrEmpty(key))
		{
			bool save = false;
			bool hasData = false;
			System.Object data = null;

			lock (threadLock)
			{
				if (saveData.ContainsKey(key))
				{
					hasData = true;
					data = saveData[key].data;
				}
			}
			
			if (!hasData)
			{
				//Save file doesn't have this yet, check if we could convert from old
				if (onTryGetOldSave != null)
				{
					// A true result marks the value for writing back, so the next Get finds it in
					// saveData. A false result discards whatever the hook wrote to data.
					if (onTryGetOldSave(key, typeof(T), out data))
					{
						save = true;
					}
					else
					{
						data = null;
					}
				}
			}
			
			if (data != null)
			{
				for (int x = 0; x < serializableConverters.Count; ++x)
				{
					if (serializableConverters[x].IsSerializedObject(data))
					{
						data = serializableConverters[x].FromSerializableObject(data);
						break;
					}
				}
	
				// Needs the stored runtime type to be assignable to T. For example, a boxed int
				// read with Get<long> fails this check, is logged, and the default is returned.
				if (typeof(T).IsAssignableFrom(data.GetType()))
				{
					loadValue = (T)data;
				}
				else
				{
					Debug.Log("[" + key + "] value type [" + data.GetType().ToString() + "] does not match the requested value type [" + typeof(T).ToString() + "]");
				}
			}
			
			//If we had to convert a save item, we need to save it out afterwards
			if (save)
			{
				// Writes loadValue, which is still the default when the type check failed. A null
				// default therefore goes through Set's removal path.
				Set<T>(key, loadValue);
			}
		}
		
		return loadValue;
	}

	/// <summary>
	/// Looks only at saveData. Unlike Get, it does not consult onTryGetOldSave.
	/// </summary>
	public static bool Has(string key)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return false;
		}
		
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		
		bool hasData = false;
		
		lock (threadLock)
		{
			hasData = saveData.ContainsKey(key);
		}
		
		return hasData;
	}

	public static void Remove(string key)
	{
		Remove(key, -1L);
	}

	/// <summary>
	/// Unlike Set, a removal here requests a save even when saving immediately is disabled, but
	/// only if the key was present.
	/// </summary>
	public static void Remove(string key, long totalPlayTimeMS)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		//Check to see if the key is valid
		if (string.IsNullOrEmpty(key))
		{
			//Return since we can't map our value to an invalid key
			return;
		}

		//Request Total Play Time if we're saving and don't have a play time specified
		if (totalPlayTimeMS < 0 && onRequestTotalPlayTimeMS != null)
		{
			totalPlayTimeMS = onRequestTotalPlayTimeMS();
		}
		
		//If the value is still negative, then just set it to zero
		if (totalPlayTimeMS < 0L)
		{
			totalPlayTimeMS = 0L;
		}

		bool removed = false;
		
		//and now check to see if the value data exists to remove
		lock (threadLock)
		{
			if (saveData.ContainsKey(key))
			{
				saveData.Remove(key);
				removed = true;
				
				if (removed)
				{
					requestSave = true;
					requestSaveTotalPlayTimeMS = totalPlayTimeMS;
					Monitor.PulseAll(threadLock);
				}
			}
		}
	}
	
	public static void RemoveAll()
	{
		RemoveAll(-1L);
	}
	
	/// <summary>
	/// Always requests a save, even if the store was already empty. ThreadSave then deletes the
	/// local file if a local load has happened.
	/// </summary>
	public static void RemoveAll(long totalPlayTimeMS)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		//Request Total Play Time if we're saving and don't have a play time specified
		if (totalPlayTimeMS < 0 && onRequestTotalPlayTimeMS != null)
		{
			totalPlayTimeMS = onRequestTotalPlayTimeMS();
		}
		
		//If the value is still negative, then just set it to zero
		if (totalPlayTimeMS < 0L)
		{
			totalPlayTimeMS = 0L;
		}

		lock (threadLock)
		{
			saveData.Clear();
			requestSave = true;
			requestSaveTotalPlayTimeMS = totalPlayTimeMS;
			Monitor.PulseAll(threadLock);
		}
	}
	
	public static void Save()
	{
		Save(-1L);
	}
	
	/// <summary>
	/// Forces a save regardless of saveImmediateEnabled. This is the way to write changes made
	/// while immediate saving is off.
	/// </summary>
	public static void Save(long totalPlayTimeMS)
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		//Request Total Play Time if we're saving and don't have a play time specified
		if (totalPlayTimeMS < 0 && onRequestTotalPlayTimeMS != null)
		{
			totalPlayTimeMS = onRequestTotalPlayTimeMS();
		}
		
		//If the value is still negative, then just set it to zero
		if (totalPlayTimeMS < 0L)
		{
			totalPlayTimeMS = 0L;
		}
		
		lock (threadLock)
		{
			requestSave = true;
			requestSaveTotalPlayTimeMS = totalPlayTimeMS;
			Monitor.PulseAll(threadLock);
		}
		
	}
	
	/// <summary>
	/// Requests both stores. ThreadLoad merges them into saveData, with cloud values winning, and
	/// reports through onLoadComplete.
	/// </summary>
	public static void Load()
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		lock (threadLock)
		{
			requestLoad = true;
			requestCloudLoad = true;
			Monitor.PulseAll(threadLock);
		}
	}
	
	public static void LoadLocal()
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		lock (threadLock)
		{
			requestLoad = true;
			Monitor.PulseAll(threadLock);
		}
	}
	
	public static void LoadCloud()
	{
		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return;
		}
		
		lock (threadLock)
		{
			requestCloudLoad = true;
			Monitor.PulseAll(threadLock);
		}
	}
	
	/// <summary>
	/// Returns a copy made under the lock, so the caller can enumerate it while the worker changes
	/// saveData.
	/// </summary>
	public static List<string> GetSaveKeys()
	{
		List<string> keys = new List<string>();

		if (!initialized)
		{
			Debug.LogError("Initialize the SaveManager before using!");
			return keys;
		}
		
		lock (threadLock)
		{
			foreach (string k in saveData.Keys)
			{
				keys.Add(k);
			}
		}
		
		return keys;
	}
	
	/// <summary>
	/// Encodes to PNG on the calling thread. A null texture leaves the previous cover image in
	/// place.
	/// </summary>
	public static void SetSaveGameTexture(Texture2D texture)
	{
		if (texture != null)
		{
			saveGameTexture = texture.EncodeToPNG();
		}
	}
	
	public static void SetSaveGameDescription(string description)
	{
		saveGameDescription = description;
	}
	
	public static void SetSaveImmediateEnabled(bool saveImmediateEnabled)
	{
		SaveManager.saveImmediateEnabled = saveImmediateEnabled;
	}
	
	/// <summary>
	/// Appends after any existing converters, so the default converter still claims Vector2,
	/// Vector3 and Quaternion first. Duplicates are detected with Equals.
	/// </summary>
	public static void AddSerializableConverter(ISerializableConverter serializableConverter)
	{
		if (serializableConverter == null)
		{
			return;
		}
		
		if (!serializableConverters.Contains(serializableConverter))
		{
			serializableConverters.Add(serializableConverter);
		}
	}

	//---------------------------------------------------------------------------
	// THREAD
	//---------------------------------------------------------------------------
	
	private static void ThreadMain()
	{
		// Worker loop: it waits only while no request is pending, copies and clears the flags
		// under the lock, then runs the save, the shutdown check and the load in that order.
		// requestShutdown is copied but never cleared here, so the cloud wait loops can still see
		// it.
		bool save = false;
		bool load = false;
		bool loadCloud = false;
		bool shutdown = false; 
		long totalPlayTimeMS = 0L;
		
		while (true)
		{
			lock (threadLock)
			{
				// An if rather than a while: a wake with nothing requested just runs one pass with
				// every flag false.
				if (!requestSave && !requestLoad && !requestCloudLoad && !requestShutdown)
				{
					try
					{
						Monitor.Wait(threadLock);
					}
					catch
					{
					}
				}
				save = requestSave;
				load = requestLoad;
				loadCloud = requestCloudLoad;
				shutdown = requestShutdown;
				totalPlayTimeMS = requestSaveTotalPlayTimeMS;
				requestSave = false;
				requestLoad = false;
				requestCloudLoad = false;
			}
			
			if (save)
			{
				save = false;
				
				if (onSaveStart != null)
				{
					onSaveStart();
				}
				
				// Runs outside threadLock, so Set and Get aren't blocked during file or cloud
				// work. ThreadSave takes the lock only to copy the entries.
				SaveLoadResult result = ThreadSave(totalPlayTimeMS);
				
				if (onSaveComplete != null)
				{
					onSaveComplete(result);
				}
			}
			
			if (shutdown)
			{
				shutdown = false;
				break;
			}
			
			if (load || loadCloud)
			{
				if (onLoadStart != null)
				{
					onLoadStart();
				}

				SaveLoadResult result = ThreadLoad(load, loadCloud);

				load = false;
				loadCloud = false;
				
				if (onLoadComplete != null)
				{
					onLoadComplete(result);
				}
			}
		}
	}
	
	/// <summary>
	/// Builds two snapshots: every entry for the local file and, with cloud support, the
	/// non-localOnly entries for the cloud. It writes or deletes each store according to its loaded
	/// flag and combines the outcomes into a SaveLoadResult.
	/// </summary>
	private static SaveLoadResult ThreadSave(long playTimeMS)
	{
		bool cloudSupport = false;
		bool saveLocal = false;
		bool saveCloud = false;	
		bool deleteCloud = false;

		//Query for Cloud Support
		if (onRequestCloudSupport != null)
		{
			cloudSupport = onRequestCloudSupport();
		}

		//Serialize Local Data
		SerializableDictionary<string, SaveData> dictionary = new SerializableDictionary<string, SaveData>();
		SerializableDictionary<string, System.Object> cloudDictionary = new SerializableDictionary<string, System.Object>();
		lock (threadLock)
		{
			foreach (KeyValuePair<string, SaveData> kvp in saveData)
			{
				if (cloudSupport)
				{
					// Copies each entry into a new SaveData so later in-place edits from Set don't
					// change the snapshot. The data object itself is shared.
					dictionary.Add(kvp.Key, new SaveData(kvp.Value.data, kvp.Value.localOnly));
					if (!kvp.Value.localOnly)
					{
						cloudDictionary.Add(kvp.Key, kvp.Value.data);
					}
				}
				else
				{
					dictionary.Add(kvp.Key, new SaveData(kvp.Value.data, kvp.Value.localOnly));
				}
			}
		}
		// An empty store deletes the local file only if it was loaded. File.Delete does not throw
		// for a missing file. If nothing was loaded, the file is left alone and counted as saved.
		if (dictionary.Count == 0)
		{
			if (localLoaded)
			{
				//Delete local data
				try
				{
					File.Delete(saveDataPath);
					saveLocal = true;
				}
				catch
				{
				}
			}
			else
			{
				saveLocal = true;
			}
		}
		// An empty cloud set becomes deleteCloud, which writes an empty dictionary, only once the
		// cloud has been loaded. Otherwise it counts as saved.
		if (cloudDictionary.Count == 0)
		{
			if (cloudSupport)
			{
				if (cloudLoaded)
				{
					deleteCloud = true;
				}
				else
				{
					saveCloud = true;
				}
			}
		}

		// Returns early when there is nothing to write. For example, with cloud support, no
		// entries, localLoaded true and cloudLoaded false, the file is deleted and both flags are
		// true, so the result is SuccessAll.
		if (dictionary.Count == 0 && cloudDictionary.Count == 0 
				&& !deleteCloud)
		{
			if (cloudSupport)
			{
				if (saveLocal && saveCloud)
				{
					return SaveLoadResult.SuccessAll;
				}
				if (saveLocal)
				{
					return SaveLoadResult.SuccessLocalFailCloud;
				}
				if (saveCloud)
				{
					return SaveLoadResult.FailLocalSuccessCloud;
				}
				return SaveLoadResult.FailureAll;
			}
			else
			{
				return saveLocal ? SaveLoadResult.SuccessLocal : SaveLoadResult.FailureLocal;
			}
		}
		
		BinaryWriter bw = null;

		if (dictionary.Count > 0)
		{
			if (localLoaded)
			{
				try
				{
					string serializedData;
					
					using (MemoryStream ms = new MemoryStream())
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Serialize(ms, dictionary);
						serializedData = Convert.ToBase64String(ms.ToArray());
					}

					// Joins the two password halves byte by byte. For example, bytes 0x0F and 0x33
					// give 0x3C. Load repeats the same steps, so both sides must match.
					byte[] passwordBytes = new byte[p1.Length];
					for (int x = 0; x < p1.Length; ++x)
					{
						passwordBytes[x] = (byte)(p1[x] ^ p2[x]);
					}
					
					string passwordStr = System.Text.Encoding.ASCII.GetString(passwordBytes);
					// Encrypt returns null on failure, which leaves the file untouched and
					// saveLocal false.
					byte[] encryptedData = Encrypt(serializedData, passwordStr);
					
					if (encryptedData != null)
					{
						// FileMode.Create truncates any old file. The ciphertext is written raw,
						// with no length prefix, because load reads to the end of the file.
						bw = new BinaryWriter(File.Open(saveDataPath, FileMode.Create, FileAccess.Write));
						bw.Write(encryptedData);
						bw.Flush();
						bw.Close();
						bw = null;
						
						saveLocal = true;
					}
				}
				catch (Exception e)
				{
					Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
				}
				finally
				{
					if (bw != null)
					{
						bw.Close();
					}
				}
			}
			else //Never loaded, so it will never need to merge
			{
				saveLocal = true;
			}
		}
		if (cloudDictionary.Count > 0 || deleteCloud)
		{
			if (cloudSupport)
			{
				if (cloudLoaded)
				{
					try
					{
						string serializedData;
						
						using (MemoryStream ms = new MemoryStream())
						{
							BinaryFormatter formatter = new BinaryFormatter();
							formatter.Serialize(ms, cloudDictionary);
							serializedData = Convert.ToBase64String(ms.ToArray());
						}

						byte[] passwordBytes = new byte[p1.Length];
						for (int x = 0; x < p1.Length; ++x)
						{
							passwordBytes[x] = (byte)(p1[x] ^ p2[x]);
						}
						
						string passwordStr = System.Text.Encoding.ASCII.GetString(passwordBytes);
						byte[] encryptedData = Encrypt(serializedData, passwordStr);

						// The cloud write has two steps, open and then commit, and each waits on
						// gpgLock for its callback. bailEarly records a shutdown seen between
						// waits.
						bool processed = true;
						bool bailEarly = false;
						
						GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata saveGame = null;

						GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
						lock (gpgLock)
						{
							gpgSaveGameOpenComplete = false;	
							gpgSaveGame = null;
						}
						// GPGSaveGameOpened sets gpgSaveGame to null on failure, so a null
						// saveGame after this wait means the open failed.
						saveGameClient.OpenWithAutomaticConflictResolution(SAVE_DATA_FILE, 
								GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
								GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseOriginal, 
								GPGSaveGameOpened);

						// Checks for shutdown under threadLock, then waits on gpgLock. The flag is
						// checked again after Wait because Shutdown's pulse also ends the wait.
						while (true)
						{
							lock (threadLock)
							{
								if (requestShutdown)
								{
									bailEarly = true;
									break;
								}
							}
							lock (gpgLock)
							{
								if (!gpgSaveGameOpenComplete)
								{
									try
									{
										Monitor.Wait(gpgLock);
									}
									catch
									{
									}
								}
								if (gpgSaveGameOpenComplete)
								{
									saveGame = gpgSaveGame;
									break;
								}
							}
						}
						
						if (bailEarly)
						{
							processed = false;	
						}
						
						if (processed)
						{
							if (saveGame != null)
							{
								// These locals hide the static fields, taking one copy of values
								// the caller's thread may change.
								string saveGameDescription = SaveManager.saveGameDescription;
								byte[] saveGameTexture = SaveManager.saveGameTexture;
								
								GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder;
								
								builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder()
									.WithUpdatedDescription(string.IsNullOrEmpty(saveGameDescription) ? string.Empty : saveGameDescription)
									.WithUpdatedPlayedTime(TimeSpan.FromMilliseconds(playTimeMS));
								if (saveGameTexture != null)
								{
									builder = builder.WithUpdatedPngCoverImage(saveGameTexture);	
								}
								
								GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updateData = builder.Build();

								lock (gpgLock)
								{
									gpgSaveGameWriteComplete = false;	
								}
								// GPGSaveGameSaved sets gpgSaveGame to null on failure, and the
								// wait below copies it, so saveGame is non-null afterwards only if
								// the commit succeeded.
								saveGameClient.CommitUpdate(saveGame, updateData, encryptedData, GPGSaveGameSaved);

								while (true)
								{
									lock (threadLock)
									{
										if (requestShutdown)
										{
											bailEarly = true;
											break;
										}
									}
									lock (gpgLock)
									{
										if (!gpgSaveGameWriteComplete)
										{
											try
											{
												Monitor.Wait(gpgLock);
											}
											catch
											{
											}
										}
										if (gpgSaveGameWriteComplete)
										{
											saveGame = gpgSaveGame;
											break;
										}
									}
								}

								if (bailEarly)
								{
									processed = false;	
								}
							}
						}
						
						saveCloud = processed && saveGame != null;
					}
					catch (Exception e)
					{
						Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
					}
				}
				else
				{
					// The cloud was never loaded, so nothing is written and the cloud side counts
					// as saved.
					saveCloud = true;
				}
			}
		}
		
		// Combines the outcomes with what was attempted. For example, with 2 cloud entries, the
		// local write succeeded and the commit failed, the result is SuccessLocalFailCloud.
		if (cloudSupport)
		{
			if (saveLocal && saveCloud)
			{
				return SaveLoadResult.SuccessAll;
			}
			if (saveLocal)
			{
				if (cloudDictionary.Count > 0 || deleteCloud)
				{
					return SaveLoadResult.SuccessLocalFailCloud;
				}
				else
				{
					return SaveLoadResult.SuccessLocal;
				}
			}
			if (saveCloud)
			{
				if (dictionary.Count > 0)
				{
					return SaveLoadResult.FailLocalSuccessCloud;
				}
				else
				{
					return SaveLoadResult.FailureCloud;
				}
			}
			if (dictionary.Count > 0 && cloudDictionary.Count == 0 && !deleteCloud)
			{
				return SaveLoadResult.FailureLocal;
			}
			if (dictionary.Count == 0)
			{
				if (cloudDictionary.Count > 0 || deleteCloud)
				{
					return SaveLoadResult.FailureCloud;
				}
			}
			if (dictionary.Count > 0)
			{
				if (cloudDictionary.Count > 0 || deleteCloud)
				{
					return SaveLoadResult.FailureAll;
				}
			}
			return SaveLoadResult.NoOp;
		}
		else
		{
			return saveLocal ? SaveLoadResult.SuccessLocal : (dictionary.Count > 0 ? SaveLoadResult.FailureLocal : SaveLoadResult.NoOp);
		}
	}
	
	/// <summary>
	/// Early exits mark stores as loaded when there is nothing to read, so later saves will write
	/// them. Otherwise it reads and decrypts the local file and the cloud blob, then merges them
	/// into saveData, with cloud values applied last.
	/// </summary>
	private static SaveLoadResult ThreadLoad(bool loadLocal, bool loadCloud)
	{
		bool cloudSupport = false;
		bool gotLocal = false;
		bool gotCloud = false;
		
		if (onRequestCloudSupport != null)
		{
			cloudSupport = onRequestCloudSupport();
		}

		if (loadLocal && loadCloud)
		{
			// Both stores were requested, there is no file and no cloud support: both count as
			// loaded and the result is FailureAll. With cloud support, loading goes on to the
			// cloud.
			if (!File.Exists(saveDataPath))
			{
				if (!cloudSupport)
				{
					localLoaded = true;
					cloudLoaded = true;
					return SaveLoadResult.FailureAll;
				}
			}
		}
		else if (loadLocal)
		{
			//possible first time load
			//sure, we could check for cloudSupport
			//but if we have no data, that's pointless since
			//we just need to save it out at that point
			//the only reason to actually do all this work
			//is to see what's on the cloud and merge potentials
			if (!File.Exists(saveDataPath))
			{
				// A first run with no file marks local as loaded, so the next save creates the
				// file.
				localLoaded = true;
				return SaveLoadResult.FailureLocal;
			}
		}
		else if (loadCloud)
		{
			if (!cloudSupport)
			{
				cloudLoaded = true;
				return SaveLoadResult.FailureCloud;
			}
		}
		
		
		
		
		
		SerializableDictionary<string, SaveData> loadedData = null;
		SerializableDictionary<string, System.Object> loadedCloudData = null;
		
		if (loadLocal)
		{
			//Handle local Data
			if (File.Exists(saveDataPath))
			{	
				BinaryReader br = null;

				try
				{
					byte[] rawData = null;
					
					br = new BinaryReader(File.OpenRead(saveDataPath));
					
					using (MemoryStream ms = new MemoryStream())
					{
						// Reads the whole file in 1024-byte chunks. The ciphertext has no header
						// and runs to the end of the file.
						byte[] buffer = new byte[1024];
						int len;
						while ((len = br.Read(buffer, 0, buffer.Length)) > 0)
						{
						    ms.Write(buffer, 0, len);
						}
						rawData = ms.ToArray();
					}
					
					br.Close();
					br = null;
					
					//Convert and deserialize that bad boy
					if (rawData != null)
					{
						byte[] passwordBytes = new byte[p1.Length];
						for (int x = 0; x < p1.Length; ++x)
						{
							passwordBytes[x] = (byte)(p1[x] ^ p2[x]);
						}
						
						string passwordStr = System.Text.Encoding.ASCII.GetString(passwordBytes);
						// Decrypt reports failure as an empty string, which skips deserialization.
						// gotLocal is still set, because no exception reaches this method.
						string serializedData = Decrypt(rawData, passwordStr);
				
						if (!string.IsNullOrEmpty(serializedData))
						{
							using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serializedData)))
							{
								BinaryFormatter formatter = new BinaryFormatter();
								System.Object d = formatter.Deserialize(ms);
								if (d != null)
								{
									// A file holding any other root type throws
									// InvalidCastException here. The catch below logs it and
									// gotLocal stays false.
									loadedData = (SerializableDictionary<string, SaveData>)d;
								}
							}
						}
					}
					
					gotLocal = true;
				}
				catch (Exception e)
				{
					Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
				}
				finally
				{
					if (br != null)
					{
						br.Close();
					}
				}
			}
			else
			{
				// Reached only in a combined load with cloud support and no file: local counts as
				// loaded and the cloud load continues.
				localLoaded = true;
			}
		}
		
		//Handle cloud
		if (loadCloud)
		{
			if (cloudSupport)
			{
				try
				{
					byte[] data = null;
					bool processed = true;
					bool bailEarly = false;
					
					GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata saveGame = null;
					
					GooglePlayGames.BasicApi.SavedGame.ISavedGameClient saveGameClient = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
					lock (gpgLock)
					{
						gpgSaveGameOpenComplete = false;	
						gpgSaveGame = null;
					}
					saveGameClient.OpenWithAutomaticConflictResolution(SAVE_DATA_FILE, 
							GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
							GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseOriginal, 
							GPGSaveGameOpened);
					while (true)
					{
						lock (threadLock)
						{
							if (requestShutdown)
							{
								bailEarly = true;
								break;
							}
						}
						lock (gpgLock)
						{
							if (!gpgSaveGameOpenComplete)
							{
								try
								{
									Monitor.Wait(gpgLock);
								}
								catch
								{
								}
							}
							if (gpgSaveGameOpenComplete)
							{
								saveGame = gpgSaveGame;
								break;
							}
						}
					}
					
					if (bailEarly)
					{
						processed = false;	
					}
					
					if (processed)
					{
						if (saveGame != null)
						{
							lock (gpgLock)
							{
								gpgSaveGameReadComplete = false;	
								gpgData = null;
							}
							// Runs only after a successful open. GPGSaveGameRead leaves gpgData
							// null on failure.
							saveGameClient.ReadBinaryData(saveGame, GPGSaveGameRead);
							while (true)
							{
								lock (threadLock)
								{
									if (requestShutdown)
									{
										bailEarly = true;
										break;
									}
								}
								lock (gpgLock)
								{
									if (!gpgSaveGameReadComplete)
									{
										try
										{
											Monitor.Wait(gpgLock);
										}
										catch
										{
										}
									}
									if (gpgSaveGameReadComplete)
									{
										data = gpgData;
										break;
									}
								}
							}
							
							if (bailEarly)
							{
								processed = false;	
							}
						}
					}
					
					if (processed)
					{
						if (data != null)
						{
							//Convert and deserialize that bad boy
							byte[] passwordBytes = new byte[p1.Length];
							for (int x = 0; x < p1.Length; ++x)
							{
								passwordBytes[x] = (byte)(p1[x] ^ p2[x]);
							}
							
							string passwordStr = System.Text.Encoding.ASCII.GetString(passwordBytes);
							string serializedData = Decrypt(data, passwordStr);
							
							if (!string.IsNullOrEmpty(serializedData))
							{
								using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serializedData)))
								{
									BinaryFormatter formatter = new BinaryFormatter();
									System.Object d = formatter.Deserialize(ms);
									if (d != null)
									{
										loadedCloudData = (SerializableDictionary<string, System.Object>)d;
									}
								}
							}
						}
					}
					
					// Requires a blob to have been read. As with local loading, a blob that
					// decrypts to nothing still counts as loaded.
					gotCloud = processed && data != null;
				}
				catch (Exception e)
				{
					Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
				}
			}
			else
			{
				cloudLoaded = true;	
			}
		}
		
		if (loadedData != null || loadedCloudData != null)
		{
			lock (threadLock)
			{
				if (loadedData != null)
				{
					foreach (KeyValuePair<string, SaveData> kvp in loadedData)
					{
						// For a key already in memory, the local file's value replaces the
						// in-memory value unless the key last came from the cloud. The in-memory
						// localOnly flag is kept.
						if (saveData.ContainsKey(kvp.Key))
						{
							//Do not overwrite data addeds since the library was initialized
							//and it exists in the cloud, prefer cloud's item overlay
							if (!lastUpdateWasFromCloud.ContainsKey(kvp.Key) || !lastUpdateWasFromCloud[kvp.Key])
							{
								SaveData sd = saveData[kvp.Key];
								sd.data = kvp.Value.data;
							}
						}
						else
						{
							// New keys take the loaded SaveData object directly, including its
							// stored localOnly flag.
							saveData.Add(kvp.Key, kvp.Value);	
						}
					}
				}
				if (loadedCloudData != null)
				{
					foreach (KeyValuePair<string, System.Object> kvp in loadedCloudData)
					{
						if (saveData.ContainsKey(kvp.Key))
						{
							// Cloud values always overwrite and clear localOnly, since they came
							// from the cloud set. The key is then marked so later local loads
							// won't replace it.
							SaveData sd = saveData[kvp.Key];
							sd.data = kvp.Value;
							sd.localOnly = false;
						}
						else
						{
							saveData.Add(kvp.Key, new SaveData(kvp.Value, false));
						}
						if (!lastUpdateWasFromCloud.ContainsKey(kvp.Key))
						{
							lastUpdateWasFromCloud.Add(kvp.Key, true);
						}
						else
						{
							lastUpdateWasFromCloud[kvp.Key] = true;
						}
					}
				}
			}
		}
		
		if (gotLocal)
		{
			localLoaded = true;
		}
		if (gotCloud)
		{
			cloudLoaded = true;
		}
		
		// For example, with both stores requested and only the local read succeeding, the result
		// is SuccessLocalFailCloud.
		if (gotLocal && gotCloud)
		{
			return SaveLoadResult.SuccessAll;
		}
		else if (gotLocal)
		{
			return (loadCloud == false) ? SaveLoadResult.SuccessLocal : SaveLoadResult.SuccessLocalFailCloud;
		}
		else if (gotCloud)
		{
			return (loadLocal == false) ? SaveLoadResult.SuccessCloud : SaveLoadResult.FailLocalSuccessCloud;	
		}
		if (loadLocal && loadCloud)
		{
			return SaveLoadResult.FailureAll;
		}
		else if (loadLocal)
		{
			return SaveLoadResult.FailureLocal;
		}
		else if (loadCloud)
		{
			return SaveLoadResult.FailureCloud;
		}
		return SaveLoadResult.NoOp;
	}
	
	/// <summary>
	/// Encrypts the UTF-8 bytes of the Base64 text with Rijndael in CBC mode. Both key and IV come
	/// from Rfc2898DeriveBytes over password and salt, which throws for a salt shorter than 8
	/// bytes. Any failure is logged and gives null.
	/// </summary>
	private static byte[] Encrypt(string source, string password)
	{
		try
		{
			byte[] sourceBytes = UTF8Encoding.UTF8.GetBytes(source);
			
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, saltBytes);
			
			// The key takes the first 32 derived bytes and the IV the next 16. Decrypt must
			// request them in the same order to get the same values.
			byte[] keyBytes = key.GetBytes(keysize / 8);
			byte[] ivBytes = key.GetBytes(16);
			
			using (RijndaelManaged rm = new RijndaelManaged())
			{
				rm.Mode = CipherMode.CBC;
				using (ICryptoTransform enc = rm.CreateEncryptor(keyBytes, ivBytes))
				{
					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
						{
							cs.Write(sourceBytes, 0, sourceBytes.Length);
							// FlushFinalBlock writes the padded last block. Without it, ms would
							// be missing the final block.
							cs.FlushFinalBlock();
							return ms.ToArray();
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
		}
		
		return null;
	}
	
	/// <summary>
	/// Reverses Encrypt and returns the Base64 text. Empty input or any failure gives an empty
	/// string.
	/// </summary>
	private static string Decrypt(byte[] source, string password)
	{
		if (source == null || source.Length == 0)
		{
			return string.Empty;
		}
		
		try
		{
			Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(password, saltBytes);
			
			byte[] keyBytes = key.GetBytes(keysize / 8);
			byte[] ivBytes = key.GetBytes(16);
			
			using (RijndaelManaged rm = new RijndaelManaged())
			{
				rm.Mode = CipherMode.CBC;
				using (ICryptoTransform dec = rm.CreateDecryptor(keyBytes, ivBytes))
				{
					using (MemoryStream ms = new MemoryStream(source))
					{
						using (CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Read))
						{
							// The plaintext is never longer than the ciphertext, because padding
							// adds at least one byte. For example, 48 bytes in gives at most 47
							// out, so a buffer of source.Length is enough.
							byte[] buffer = new byte[source.Length];
							int read = 0;
							int count;
							while (read < buffer.Length && (count = cs.Read(buffer, read, buffer.Length - read)) > 0)
							{
								read += count;
							}
							return UTF8Encoding.UTF8.GetString(buffer, 0, read);
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Debug.Log("Exception [" + e.ToString() + "], [" + e.StackTrace + "]");
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Sets the flag even on failure, with a null saved game, so the waiting worker wakes instead
	/// of waiting for ever.
	/// </summary>
	private static void GPGSaveGameOpened(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, 
			GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata savedGame)
	{
		if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
		{
			lock (gpgLock)
			{
				gpgSaveGameOpenComplete = true;	
				gpgSaveGame = savedGame;
				Monitor.PulseAll(gpgLock);
			}
		}
		else
		{
			lock (gpgLock)
			{
				gpgSaveGameOpenComplete = true;	
				gpgSaveGame = null;
				Monitor.PulseAll(gpgLock);
			}
		}
	}
	
	/// <summary>
	/// On success gpgSaveGame keeps the game from the open step, and ThreadSave reads a non-null
	/// value as a successful commit.
	/// </summary>
	private static void GPGSaveGameSaved(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status,
			GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata savedGame)
	{
		lock (gpgLock)
		{
			gpgSaveGameWriteComplete = true;	
			if (status != GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				gpgSaveGame = null;
			}
			Monitor.PulseAll(gpgLock);
		}
	}
	
	/// <summary>
	/// Failure stores null data, so ThreadLoad skips decryption and gotCloud stays false.
	/// </summary>
	private static void GPGSaveGameRead(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status,
			byte[] saveGameData)
	{
		if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
		{
			lock (gpgLock)
			{
				gpgSaveGameReadComplete = true;	
				gpgData = saveGameData;
				Monitor.PulseAll(gpgLock);
			}
		}
		else
		{
			lock (gpgLock)
			{
				gpgSaveGameReadComplete = true;	
				gpgData = null;
				Monitor.PulseAll(gpgLock);
			}
		}
	}
}
