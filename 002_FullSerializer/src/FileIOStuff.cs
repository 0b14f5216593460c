/*
 * Persists data with BinaryFormatter. Save and Load handle strings, and SaveObj and LoadObj handle
 * any serializable object, all under Application.persistentDataPath. SaveInResourceFolder writes
 * under Application.dataPath, and DeserializeBytes reads from an in-memory byte array.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class FileIOStuff {
	public static void SaveInResourceFolder(string fileName, object obj){
		BinaryFormatter bf = new BinaryFormatter();
		// File.Create replaces any existing file of that name.
		FileStream file = File.Create (Application.dataPath + "/" + fileName);
		bf.Serialize (file, obj);
		file.Close ();
		if(Debug.isDebugBuild) Debug.Log ("Saved in " + Application.dataPath + "/" + fileName); 
	}

	public static void Save(string fileName, string data){
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + "/" + fileName, FileMode.OpenOrCreate);
		bf.Serialize(file, data);
		file.Close();
	}

	public static void SaveObj(string fileName, object obj){
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = File.Open(Application.persistentDataPath + "/" + fileName, FileMode.OpenOrCreate);
		bf.Serialize(file, obj);
		file.Close();
	}

	/// <summary>
	/// Returns string.Empty when the file does not exist, and the cast throws if the file holds
	/// something other than a string.
	/// </summary>
	public static string Load(string fileName){
		if(File.Exists (Application.persistentDataPath + "/" + fileName)) {
			BinaryFormatter bf = new BinaryFormatter ();
			FileStream file = File.Open (Application.persistentDataPath + "/" + fileName, FileMode.Open);
			string save = (string)bf.Deserialize (file);
			file.Close ();
			return save;
		} else {
			return string.Empty;
		}
	}

	/// <summary>
	/// Returns null when the file does not exist, and the caller must cast the result to the type
	/// it saved.
	/// </summary>
	public static object LoadObj(string fileName){
		if(File.Exists (Application.persistentDataPath + "/" + fileName)) {
			BinaryFormatter bf = new BinaryFormatter ();
			FileStream file = File.Open (Application.persistentDataPath + "/" + fileName, FileMode.Open);
			object save = bf.Deserialize (file);
			file.Close ();
			return save;
		} else {
			return null;
		}
	}

	public static object DeserializeBytes(byte[] bytes){
		BinaryFormatter bf = new BinaryFormatter ();
		MemoryStream stream = new MemoryStream (bytes);
		object save = bf.Deserialize (stream);
		return save;
	}
}
