/*
 * Serializes game entities to a text format and rebuilds them from it, and adds file helpers for
 * user data, screenshots, CSV files and hashes. Construction uses reflection once: each
 * serializable type's SaveField fields go into a name-to-FieldInfo table keyed by EntityType, and
 * a table of TypeConverters covers the field types that can be parsed back. Saving writes a
 * SavefileInfo entry first, then each entity as an info segment followed by a data segment. Every
 * loader splits the text on the same separators, checks and drops the leading SavefileInfo pair,
 * and passes each EntityInfo to a caller callback that creates the object whose fields are then
 * set. LoadMerge_WithData layers a save file over a base level file by matching entity guids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace AlriVex
{
	public class SaveSystem {
		/// <summary>
		/// Lazily filled by the static path properties below and reused on every later call.
		/// </summary>
		static string path, pathToSave, pathToUserData, pathToScreenshots;
		static SaveSystem serializer;

		public const string savefileExtension = ".save", basefileExtension = ".dat", screenshotFileExtension = ".png";
		public const char V3_SEP = ','; // comma
		/// <summary>
		/// Writing uses this char while reading splits on _infoFieldSep, so the two must hold the
		/// same character or saved files stop parsing.
		/// </summary>
		char infoFieldSep = '|';
		public const string fieldSep = "\r\n"; //CR LF (what text editors use)

		static public float version = 1f;

		/// <summary>
		/// Receives the parsed EntityInfo and returns the object whose SaveField fields are then
		/// filled; a null return makes LoadEntityData log and skip the data.
		/// </summary>
		public delegate object CreateObject (EntityInfo entityInfo);

		/// <summary>
		/// Keys are the SaveField name, or the field name when that is empty, so the keys written
		/// to a file are these names and not necessarily the C# field names.
		/// </summary>
		public Dictionary <string, FieldInfo> _entityInfoFields;
		public Dictionary <EntityType, Dictionary <string, FieldInfo>> TypeToFields;
		public Dictionary <Type, TypeConverter> typeConverters;
		public StringBuilder sb;
		public static bool writingToSaveFile;

		/// <summary>
		/// Split-side copies of infoFieldSep, infoSep and fieldSep; each pair must stay equal for a
		/// written file to read back.
		/// </summary>
		char[] _infoFieldSep = new char[] { '|' };
		string infoSep = ":";
		string[] _infoSep = new string[] { ":" };
		string[] _fieldSep = new string[] { fieldSep };

		public const int objectsPerFrame = 5;

		/// <summary>
		/// Builds the type lists from the resource prefabs, casting each prefab's array index to
		/// EntityType, so prefab order defines which EntityType maps to which component type. Null
		/// slots are skipped, and prefabs without an IEntity component are logged and left out.
		/// </summary>
		public SaveSystem () {

			ResourceReference resRef = Resource.GetResourceRef();
			var types = new List <Type>(resRef.prefabs.Length);
			var entityTypes = new List <EntityType>(resRef.prefabs.Length);
			for ( int i = 0; i < resRef.prefabs.Length; ++i ) {
				GameObject go = resRef.prefabs[i];
				if ( go != null ) {
					IEntity entity = go.GetComponent<IEntity> ();
					if ( entity != null ) {
						entityTypes.Add ((EntityType)i);
						types.Add (entity.GetType ());
					}
					else {
						Debug.Log ("Resource isn't Entity!! " + go.name);
					}
				}
			}
			CreateSaveSystem (types, entityTypes);
		}

		/// <summary>
		/// The two lists are parallel: serializableEntityTypes[i] names the type at
		/// serializableTypes[i]. Both lists are modified, because CreateSaveSystem appends
		/// SavefileInfo to each.
		/// </summary>
		public SaveSystem (List <Type> serializableTypes, List <EntityType> serializableEntityTypes) {
			CreateSaveSystem (serializableTypes, serializableEntityTypes);
		}

		static public string PathToScreenshots {
			get {
				if ( string.IsNullOrEmpty (pathToScreenshots) ) {
					pathToScreenshots = Application.streamingAssetsPath + "/Screenshots/";
				}
				return pathToScreenshots;
			}
		}
		static public string PathToSave {
			get {
				if ( string.IsNullOrEmpty (pathToSave) ) {
					pathToSave = Application.streamingAssetsPath + "/Save/";
				}
				return pathToSave;
			}
		}
		static public string PathToUserData {
			get {
				if ( string.IsNullOrEmpty (pathToUserData) ) {
					pathToUserData = Application.persistentDataPath + "/ThePedestrian.save";
				}
				return pathToUserData;
			}
		}
		static public string Path {
			get {
				if ( string.IsNullOrEmpty (path) ) {
					path = Application.streamingAssetsPath + "/Levels2000/";
				}
				return path;
			}
		}

		/// <summary>
		/// Always replaces the shared instance, unlike Serializer, which only creates one when none
		/// exists.
		/// </summary>
		static public void CreateSerializer() {
			serializer = new SaveSystem();
		}
		static public SaveSystem Serializer {
			get {
				if ( serializer == null ) {
					serializer = new SaveSystem();
				}
				return serializer;
			}
		}

		void CreateSaveSystem (List <Type> serializableTypes, List <EntityType> serializableEntityTypes) {
			sb = new StringBuilder(20992);
			// Only a field whose exact FieldType is a key here can be loaded; any other type is
			// logged and skipped when read back, even though saving still writes it through
			// Convert.ToString.
			this.typeConverters = new Dictionary<Type, TypeConverter> (19) {
				{ typeof(bool), new BooleanConverter() },
				{ typeof(int), new Int32Converter() },
				{ typeof(short), new Int16Converter() },
				{ typeof(float), new SingleConverter() },
				{ typeof(string), new StringConverter() },
				{ typeof(Vector2), new V2Converter() },
				{ typeof(Vector3), new V3Converter() },
				{ typeof(EntityType), new EntityTypeConverter() },
				{ typeof(Portal.PortalMode), new EnumConverter(typeof(Portal.PortalMode)) },
				{ typeof(VerticalPortal.DoorFunction), new EnumConverter(typeof(VerticalPortal.DoorFunction)) },
				{ typeof(Piston.Delay), new EnumConverter(typeof(Piston.Delay)) },
				{ typeof(Property <bool>), new PropertyBoolConverter() },
				{ typeof(Property <int>), new PropertyIntConverter() },
				{ typeof(Property <float>), new PropertyFloatConverter() },
				{ typeof(Property <string>), new PropertyStringConverter() },
				{ typeof(Property <Vector3>), new PropertyV3Converter() },
				{ typeof(Property <Vector2>), new PropertyV2Converter() },
				{ typeof(PropertyList <int>), new IntListConverter() },
				{ typeof(PropertyList <string>), new StringListConverter() },
			};
			//entityinfo
			var eitypeFields =
				(from prop in typeof(EntityInfo).GetFields () where Attribute.IsDefined (prop, typeof(SaveField)) select prop)
				.OrderBy (f => f.GetCustomAttributes (false).OfType <SaveField> ().First ().Order)
				.ToArray ();
			// Fields are inserted after sorting by SaveField.Order, and WriteEntity writes the
			// info keys by enumerating this dictionary. Two fields with the same save name make
			// Add throw.
			_entityInfoFields = new Dictionary<string, FieldInfo> (eitypeFields.Length);
			for ( int j = 0; j < eitypeFields.Length; ++j ) {
				string name = eitypeFields[j].GetCustomAttributes (false).OfType <SaveField> ().First ().Name;
				if ( string.IsNullOrEmpty (name) )
					name = eitypeFields[j].Name;
				_entityInfoFields.Add (name, eitypeFields[j]);

			}

			var saveFileType = typeof(SavefileInfo);
			// SavefileInfo is appended to both lists at the same position, which keeps them
			// parallel for the loop below.
			serializableTypes.Add (saveFileType);
			serializableEntityTypes.Add (EntityType.SavefileInfo);

			TypeToFields = new Dictionary<EntityType, Dictionary <string, FieldInfo>> (serializableTypes.Count);

			for ( int i = 0; i < serializableTypes.Count; ++i ) {
				Type type = serializableTypes[i];
				var typeFields =
					(from prop in (type).GetFields () where Attribute.IsDefined (prop, typeof(SaveField)) select prop)
					.OrderBy (f => f.GetCustomAttributes (false).OfType <SaveField> ().First ().Order)
					.ToArray ();

				var _typeFields = new Dictionary<string, FieldInfo> (typeFields.Length);

				for ( int j = 0; j < typeFields.Length; ++j ) {
					string name = typeFields[j].GetCustomAttributes (false).OfType <SaveField> ().First ().Name;
					if ( string.IsNullOrEmpty (name) )
						name = typeFields[j].Name;
					_typeFields.Add (name, typeFields[j]);
				}
				// Each EntityType may appear once; a second entry for the same type makes Add
				// throw.
				TypeToFields.Add (serializableEntityTypes[i], _typeFields);
			}
		}

		/// <summary>
		/// Reads both files fully and merges them; the first path is the base level and the second
		/// is the save layered over it.
		/// </summary>
		public void LoadMerge_WithPath (string baseFilePath, string saveFilePath, CreateObject CreateEntityCallback) {
			string d0, d1;
			using ( var sr = new StreamReader(baseFilePath) ) {
				d0 = sr.ReadToEnd();
			}
			using ( var sr = new StreamReader(saveFilePath) ) {
				d1 = sr.ReadToEnd();
			}
			LoadMerge_WithData(d0, d1, CreateEntityCallback);
		}
		public void LoadMerge_Mix (string baseFilePath, string saveFileData, CreateObject CreateEntityCallback) {
			string d0;
			using ( var sr = new StreamReader(baseFilePath) ) {
				d0 = sr.ReadToEnd();
			}
			LoadMerge_WithData (d0, saveFileData, CreateEntityCallback);
		}
		/// <summary>
		/// Needs both texts non-empty, and each must start with a SavefileInfo entry; if either
		/// does not, it logs a warning and creates nothing. Base entities come first, in base
		/// order, followed by entities found only in the save.
		/// </summary>
		public void LoadMerge_WithData (string textData1, string textData2, CreateObject CreateEntityCallback) {
			if ( !string.IsNullOrEmpty (textData1) && !string.IsNullOrEmpty (textData2) ) {
				// Splitting on the info separator yields alternating entries: even indexes hold an
				// entity's info segment and odd indexes its data segment.
				List <string> d0 = new List<string> (textData1.Split (_infoFieldSep, StringSplitOptions.RemoveEmptyEntries));
				List <string> d1 = new List<string> (textData2.Split (_infoFieldSep, StringSplitOptions.RemoveEmptyEntries));

				EntityInfo si0 = new EntityInfo ();
				LoadEntityInfo_NEW (si0, _entityInfoFields, d0 [0]);
				if ( si0.type != EntityType.SavefileInfo ) {
					Debug.LogWarning ("No SavefileInfo!! The first entry in the file should be of type SavefileInfo");
					return;
				}
				else if ( si0.type == EntityType.SavefileInfo ) {
					// Drops the SavefileInfo info/data pair so that index 0 is the first real
					// entity.
					d0.RemoveRange (0, 2);
				}

				EntityInfo si1 = new EntityInfo ();
				LoadEntityInfo_NEW (si1, _entityInfoFields, d1 [0]);
				if ( si1.type != EntityType.SavefileInfo ) {
					Debug.LogWarning ("No SavefileInfo!! The first entry in the file should be of type SavefileInfo");
					return;
				}
				else if ( si1.type == EntityType.SavefileInfo ) {
					d1.RemoveRange (0, 2);
				}

				// eis[j] is parsed from d1[j*2], and its data sits at d1[j*2+1]; this alignment is
				// kept below by removing from eis and d1 together.
				List <EntityInfo> eis = LoadEntityInfo_All (d1);
				for ( int i = 0; i < d0.Count; i += 2 ) {
					EntityInfo ei = new EntityInfo ();
					LoadEntityInfo_NEW (ei, _entityInfoFields, d0[i]);
					int datai = i + 1;
					int ieoffset = -1;
					int eimatchindex = -1;
					bool foundMatching = false;
					for ( int j = 0; j < eis.Count; ++j ) {
						if ( ei.guid == eis[j].guid ) {
							// Re-reads the info with the matching save entry merged in, using the
							// same combining rule as the four-argument LoadEntityData.
							LoadEntityInfo_NEW (ei, _entityInfoFields, d0[i], d1 [j * 2]);
							ieoffset = j * 2 + 1;
							eimatchindex = j;
							foundMatching = true;
							break;
						}
					}
					//ignore a bunch of entities
					if ( !foundMatching )
						if ( ei.type == EntityType.Key || ei.type == EntityType.Crate || ei.type == EntityType.WireSign || ei.type == EntityType.ComponentPiece )
							continue;

					Dictionary <string, FieldInfo> typeFields;
					if ( TypeToFields.TryGetValue (ei.type, out typeFields) ) {
						object entity = CreateEntityCallback (ei);
						if ( ieoffset == -1 ) {
							//just use data from self
							LoadEntityData (entity, typeFields, d0[datai]);
						}
						else {
							LoadEntityData (entity, typeFields, d0[datai], d1[ieoffset]);
							// Removing the match from eis and its two d1 entries at the same time
							// keeps d1[j*2] aligned with eis[j]. A matched entry is removed only
							// when its type has a field table, so a match that fails that lookup
							// stays in eis and reaches the loop below.
							eis.RemoveAt (eimatchindex);
							d1.RemoveRange (eimatchindex * 2, 2);
						}
					}
				}
				// What remains in eis are save entities with no base counterpart; their data comes
				// from d1 alone.
				for ( int i = 0; i < eis.Count; ++i ) {
					EntityInfo ei = eis [i];
					Dictionary <string, FieldInfo> typeFields;
					if ( TypeToFields.TryGetValue (ei.type, out typeFields) ) {
						object entity = CreateEntityCallback (ei);
						LoadEntityData (entity, typeFields, d1[i*2+1]);
					}
				}
			}
			else {
				Debug.LogWarning (string.Format ("One of these files are Empty! {0} : {1}", textData1, textData2));
			}
		}
		/// <summary>
		/// Reads the whole file synchronously, yields once, then yields again whenever i is a
		/// multiple of objectsPerFrame. Because i steps by 2, that is at i = 0, 10, 20…, which is
		/// once every five entities.
		/// </summary>
		public IEnumerator Load_Slow (string fullFilePath, CreateObject CreateEntityCallback) {
			string data_text;
			using ( var sr = new StreamReader (fullFilePath) ) {
				data_text = sr.ReadToEnd ();
			}
			yield return null;
			if ( !string.IsNullOrEmpty (data_text) ) {
				List <string> data = new List<string> (data_text.Split (_infoFieldSep, StringSplitOptions.RemoveEmptyEntries));

				EntityInfo savefileInfo = new EntityInfo ();
				LoadEntityInfo_NEW (savefileInfo, _entityInfoFields, data [0]);
				// Without a leading SavefileInfo this only warns, so loading starts from the first
				// entry. The merge loader returns instead.
				if ( savefileInfo.type != EntityType.SavefileInfo ) {
					Debug.LogWarning ("No SavefileInfo!! The first entry in the file should be of type SavefileInfo");
				}
				else if ( savefileInfo.type == EntityType.SavefileInfo ) {
					data.RemoveRange (0, 2);
				}

				for ( int i = 0; i < data.Count; i += 2 ) {
					EntityInfo entityInfo = new EntityInfo ();
					LoadEntityInfo_NEW (entityInfo, _entityInfoFields, data [i]);
					Dictionary<string, FieldInfo> fields;
					if ( TypeToFields.TryGetValue (entityInfo.type, out fields) ) {
						object entity = CreateEntityCallback (entityInfo);
						LoadEntityData (entity, fields, data [i + 1]);
					}

					if ( i % objectsPerFrame == 0 ) {
						yield return null;
					}
				}
			}
		}
		public void Load_Immediate (string fullFilePath, CreateObject CreateEntityCallback) {
			string data_text;
			using ( var sr = new StreamReader(fullFilePath) ) {
				data_text = sr.ReadToEnd();
			}
			Load_Immediate_WithData(data_text, CreateEntityCallback);
		}
		/// <summary>
		/// Loads from text that is already in memory, in the same way as Load_Slow but without
		/// yielding; empty or null text creates nothing.
		/// </summary>
		public void Load_Immediate_WithData (string textData, CreateObject CreateEntityCallback) {
			if ( !string.IsNullOrEmpty (textData) ) {
				List <string> data = new List<string> (textData.Split (_infoFieldSep, StringSplitOptions.RemoveEmptyEntries));

				EntityInfo savefileInfo = new EntityInfo ();
				LoadEntityInfo_NEW (savefileInfo, _entityInfoFields, data[0]);
				if ( savefileInfo.type != EntityType.SavefileInfo ) {
					Debug.LogWarning ("No SavefileInfo!! The first entry in the file should be of type SavefileInfo");
				}
				else if ( savefileInfo.type == EntityType.SavefileInfo ) {
					data.RemoveRange (0, 2);
				}

				for ( int i = 0; i < data.Count; i += 2 ) {
					EntityInfo entityInfo = new EntityInfo ();
					LoadEntityInfo_NEW (entityInfo, _entityInfoFields, data[i]);
					Dictionary<string, FieldInfo> fields;
					if ( TypeToFields.TryGetValue (entityInfo.type, out fields) ) {
						object entity = CreateEntityCallback (entityInfo);
						LoadEntityData (entity, fields, data[i+1]);
					}
				}
			}
		}

		/// <summary>
		/// Clears the given builder and fills it with the whole save text. An empty list leaves the
		/// builder unchanged. The SavefileInfo entry goes first because every loader checks the
		/// first pair for it.
		/// </summary>
		public void SaveInto (List <IEntity> props, StringBuilder stringB) {
			if ( props.Count == 0 ) {
				Debug.LogWarning ("No entities to save");
				return;
			}
			stringB.Length = 0;

			SavefileInfo savefileInfo = new SavefileInfo ();
			savefileInfo.PrepSave ();
			WriteEntity (savefileInfo, stringB);

			for ( int i = 0; i < props.Count; ++i ) {
				IEntity entity = props [i];
				// PrepSave runs right before the entity's fields are read, so values it updates
				// are the ones written.
				entity.PrepSave ();
				WriteEntity (entity, stringB);
			}
		}

		/// <summary>
		/// Same text as SaveInto, built in the shared sb and then written to the path, overwriting
		/// any existing file. An empty list writes no file.
		/// </summary>
		public void Save (List <IEntity> props, string fullFilePath) {
			if ( props.Count == 0 ) {
				Debug.LogWarning ("No entities to save");
				return;
			}
			sb.Length = 0;

			SavefileInfo savefileInfo = new SavefileInfo ();
			savefileInfo.PrepSave ();
			WriteEntity (savefileInfo, sb);

			for ( int i = 0; i < props.Count; ++i ) {
				IEntity entity = props [i];
				entity.PrepSave ();
				WriteEntity (entity, sb);
			}

			using ( var sw = new StreamWriter (fullFilePath) ) {
				sw.Write (sb);
			}
		}

        /// <summary>
        /// Writes one entity as "|k1:v1:k2:v2:|" followed by CR LF, then each field as "name", CR
        /// LF, "value", CR LF. An entity whose type has no field table writes nothing.
        /// </summary>
        private void WriteEntity (IEntity entity, StringBuilder sb) {
            Dictionary<string, FieldInfo> fields;
			if ( TypeToFields.TryGetValue (entity.Info.type, out fields) ) {
				sb.Append (infoFieldSep);
				foreach ( KeyValuePair <string, FieldInfo> info in _entityInfoFields ) {
					sb.Append (info.Key);
					sb.Append (infoSep);
					sb.Append (info.Value.GetValue(entity.Info));
					sb.Append (infoSep);
				}
				sb.Append (infoFieldSep);
				sb.Append (fieldSep);
				foreach ( KeyValuePair <string, FieldInfo>  field in fields ) {
					var val = field.Value.GetValue (entity);
					// Null fields and fields whose text is empty are left out, so every value a
					// loader reads back is non-empty; on load, a missing field keeps whatever the
					// created object already holds.
					if ( val != null ) {
						string valString = Convert.ToString (val, CultureInfo.InvariantCulture);

						if ( !string.IsNullOrEmpty (valString) ) {
							sb.Append (field.Key);
							sb.Append (fieldSep);
							sb.Append (valString);
							sb.Append (fieldSep);
						}
					}
				}
			}
		}

		/// <summary>
		/// Info segments are read as alternating key and value after splitting on ':', for example
		/// "type:X:guid:Y:" gives type=X and guid=Y. A repeated key makes Add throw.
		/// </summary>
		void LoadEntityInfo_NEW (EntityInfo entityInfo, Dictionary <string, FieldInfo> infoFields, string data) {
			var parts = data.Split (_infoSep, StringSplitOptions.RemoveEmptyEntries);
			var dictData = new Dictionary <string, string> ();
			for ( int i = 0; i < parts.Length; i += 2 ) {
				dictData.Add (parts[i], parts[i+1]);
			}
			LoadEntityInfo_Internal (entityInfo, infoFields, dictData);
		}
		/// <summary>
		/// Merges two info segments: data2 (the save) is the base of the dictionary. A key that
		/// exists in both with different values becomes "saveValue baseValue", joined by a space,
		/// and keys that exist only in data1 are added. The result is applied through
		/// LoadEntityData_Internal.
		/// </summary>
		void LoadEntityInfo_NEW (EntityInfo entityInfo, Dictionary <string, FieldInfo> infoFields, string data1, string data2) {
			var parts = data1.Split (_infoSep, StringSplitOptions.RemoveEmptyEntries);
			var parts2 = data2.Split (_infoSep, StringSplitOptions.RemoveEmptyEntries);
			var dictData = new Dictionary <string, string> ();
			for ( int i = 0; i < parts2.Length; i += 2 ) {
				dictData.Add (parts2[i], parts2[i+1]);
			}
			for ( int i = 0; i < parts.Length; i += 2 ) {
				string key = parts[i];
				string val = parts[i+1];
				string val2 = string.Empty;
				dictData.TryGetValue (key, out val2);
				if ( !string.IsNullOrEmpty (val2) ) {
					if ( val.Equals (val2) == false )
						dictData[key] = val2 + ' ' + val;
				}
				else {
					dictData.Add (key, val);
				}
			}
			LoadEntityData_Internal (entityInfo, infoFields, dictData);
		}

		/// <summary>
		/// Converts each value with the converter for the field's exact type; unknown keys and
		/// unsupported types are logged and skipped rather than failing the load.
		/// </summary>
		void LoadEntityInfo_Internal (EntityInfo entityInfo, Dictionary <string, FieldInfo> infoFields, Dictionary <string, string> data) {
			foreach ( KeyValuePair <string, string> entry in data ) {
				string key = entry.Key;
                string valtext = entry.Value;
                if ( infoFields.TryGetValue(key, out var value) ) {
					if ( typeConverters.TryGetValue (value.FieldType, out var converter) ) {
						object val = converter.ConvertFromInvariantString (valtext);
						value.SetValue(entityInfo, val);
					}
					else {
						Debug.LogWarning ("Couldn't parse value in file... skipping: " + value.FieldType + " " + key + " "  + valtext);
                    }
                }
				else {
					Debug.LogWarning ("Couldn't find field with that name... skipping: " + key);
				}
			}
		}
		/// <summary>
		/// Reads the data segment as alternating field name and value; the leading CR LF that
		/// WriteEntity places after the info segment turns into an empty piece, which the split
		/// option drops.
		/// </summary>
		void LoadEntityData (object entity, Dictionary <string, FieldInfo> typeFields, string data) {
			if ( entity == null ) {
				Debug.Log ("Entity was null. Skipping");
				return;
			}
			var parts = data.Split (_fieldSep, StringSplitOptions.RemoveEmptyEntries);
			var dictData = new Dictionary <string, string> ();
			for ( int i = 0; i < parts.Length; i += 2 ) {
				dictData.Add (parts[i], parts[i+1]);
			}
			LoadEntityData_Internal (entity, typeFields, dictData);
		}
		/// <summary>
		/// Same combining rule as the info merge. For example, base "1,2,3" and save "4,5,6" for
		/// one key give "4,5,6 1,2,3", which is then passed to that field's converter, while equal
		/// values stay as they are.
		/// </summary>
		void LoadEntityData (object entity, Dictionary <string, FieldInfo> typeFields, string data1, string data2) {
			if ( entity == null ) {
				Debug.Log ("Entity was null. Skipping");
				return;
			}
			var parts = data1.Split (_fieldSep, StringSplitOptions.RemoveEmptyEntries);
			var parts2 = data2.Split (_fieldSep, StringSplitOptions.RemoveEmptyEntries);
			var dictData = new Dictionary <string, string> ();
			for ( int i = 0; i < parts2.Length; i += 2 ) {
				dictData.Add (parts2[i], parts2[i+1]);
			}
			for ( int i = 0; i < parts.Length; i += 2 ) {
				string key = parts[i];
				string val = parts[i+1];
				string val2 = string.Empty;
				dictData.TryGetValue (key, out val2);
				if ( !string.IsNullOrEmpty (val2) ) {
					if ( val.Equals (val2) == false )
						dictData[key] = val2 + ' ' + val;
				}
				else {
					dictData.Add (key, val);
				}
			}
			LoadEntityData_Internal (entity, typeFields, dictData);
		}
        void LoadEntityData_Internal (object entity, Dictionary <string, FieldInfo> typeFields, Dictionary <string, string> data) {
			foreach ( KeyValuePair <string, string> entry in data ) {
				string key = entry.Key;
                string valtext = entry.Value;
                if ( typeFields.TryGetValue(key, out var value) ) {
					if ( typeConverters.TryGetValue (value.FieldType, out var converter) ) {
						object val = converter.ConvertFromInvariantString (valtext);
						value.SetValue(entity, val);
					}
					else {
						Debug.LogWarning ("Couldn't parse value in file... skipping: " + value.FieldType + " " + key + " "  + valtext);
                    }
                }
				else {
					Debug.LogWarning ("Couldn't find field with that name... skipping: " + key);
				}
			}
		}
		/// <summary>
		/// Parses only the info entries (even indexes) of a save list whose SavefileInfo pair is
		/// already removed. An odd count is logged, and integer division then ignores the unpaired
		/// last entry.
		/// </summary>
		List <EntityInfo> LoadEntityInfo_All (List <string> data) {
			if ( data.Count % 2 != 0 ) {
				Debug.LogError ("Data in file doesn't contain the same number of Entityinfo and dataInfo entries");
			}
			var list = new List <EntityInfo> (data.Count/2);
			for ( int i = 0; i < data.Count/2; ++i ) {
				EntityInfo ei = new EntityInfo ();
				LoadEntityInfo_NEW (ei, _entityInfoFields, data[i*2]);
				list.Add (ei);
			}
			return list;
		}
		/// <summary>
		/// Returns the SHA-1 of the file bytes as lowercase hex: 20 bytes at two characters each
		/// give 40 characters. A missing file logs an error and returns an empty string.
		/// </summary>
		public static string GetHash (string fullFilePath) {
			if ( !File.Exists (fullFilePath) ) {
				Debug.LogError ("File doesn't exist: " + fullFilePath);
				return string.Empty;
			}
			StringBuilder sb = new StringBuilder ();
			using ( SHA1 sha = SHA1.Create () ) {
				FileStream fileStream = new FileStream (fullFilePath, FileMode.Open);
				byte[] hash = sha.ComputeHash (fileStream);
				fileStream.Close ();
				for ( int i = 0; i < hash.Length; ++i ) {
					sb.Append (hash[i].ToString ("x2"));
				}
			}
			return sb.ToString ();
		}
		/// <summary>
		/// Searches recursively: ".dat" files under Path and ".save" files under PathToSave,
		/// returning the first entry from Directory.GetFiles. Any other extension returns an empty
		/// string without a warning.
		/// </summary>
		static public string FindFilePath(string filename, string fileExtension) {
			if ( fileExtension == basefileExtension ) {
				var files = Directory.GetFiles (Path, filename + fileExtension, SearchOption.AllDirectories);
				if ( files.Length > 0 ) {
					return files [0];
				}
				else {
					Debug.LogWarning ("File doesn't exist " + filename);
					return string.Empty;
				}
			}
			else if ( fileExtension == savefileExtension ) {
				var files = Directory.GetFiles (PathToSave, filename + savefileExtension, SearchOption.AllDirectories);
				if ( files.Length > 0 ) {
					return files [0];
				}
				else {
					Debug.LogWarning ("File doesn't exist " + filename);
					return string.Empty;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Overwrites the single user data file with the given text.
		/// </summary>
		static public void SaveUserData (string data) {
			using ( StreamWriter writer = new StreamWriter (PathToUserData) ) {
				writer.Write (data);
			}
		}
		/// <summary>
		/// A missing file yields an empty string rather than null.
		/// </summary>
		static public string LoadUserData () {
			if ( !File.Exists (PathToUserData) )
				return string.Empty;
			string data;
			using ( StreamReader reader = new StreamReader (PathToUserData) ) {
				data = reader.ReadToEnd ();
			}
			return data;
		}

		static public bool HasUserData() {
			return false;
		}

		/// <summary>
		/// Treats everything up to the last '/' as a subfolder of PathToScreenshots. For example,
		/// "a/b/shot" creates ".../Screenshots/a/b/" if needed and writes "shot.png" there, while
		/// "shot" is written directly in Screenshots.
		/// </summary>
		static public void SaveScreenshot(string path, byte[] data) {
			int pathIndex = path.LastIndexOf ('/');
			string filename;
			string fullPathToScreenshot = PathToScreenshots;
			if ( pathIndex == -1 ) {
				filename = path;
			}
			else {
				pathIndex += 1;
				fullPathToScreenshot += path.Substring (0, pathIndex);
				filename = path.Substring (pathIndex, path.Length - pathIndex);
			}
			if ( !Directory.Exists (fullPathToScreenshot) ) {
				Directory.CreateDirectory (fullPathToScreenshot);
			}
			File.WriteAllBytes (fullPathToScreenshot + filename + screenshotFileExtension, data);
		}

		/// <summary>
		/// Removes commas and newlines from each value, appends a comma after every value and a
		/// newline after every elementsPerLine values. For example, {"a","b","c"} with 2 gives
		/// "a,b,\nc,". elementsPerLine must be nonzero because it is used as a modulus. Null or
		/// empty data writes "No Data".
		/// </summary>
		static public void SaveCSV (string fullPath, string [] data, int elementsPerLine) {
			if ( string.IsNullOrEmpty (fullPath) ) {
				Debug.Log ("Save CSV: fullPath empty");
				return;
			}
			StringBuilder sb = new StringBuilder();
			if ( data == null || data.Length == 0 ) {
				sb.Append ("No Data");
			}
			else {
				for ( int i = 0; i < data.Length; ++i ) {
					// Stripping separators from the values keeps LoadCSV's comma split aligned
					// with the original elements.
					sb.Append (data[i].Replace(",","").Replace("\n", ""));
					sb.Append (",");

					if ( (i+1) % elementsPerLine == 0 ) {
						sb.Append ("\n");
					}
				}
			}
			File.WriteAllText (fullPath, sb.ToString());

			Debug.Log ("CSV file saved");
		}
		/// <summary>
		/// Returns null and logs an error when the file is missing. Line breaks are dropped, so the
		/// result is one flat array: "a,b,\nc," becomes {"a","b","c"}, and a file holding "No Data"
		/// becomes {"No Data"}.
		/// </summary>
		public static string [] LoadCSV (string fullPath) {
			if ( !File.Exists (fullPath) ) {
				Debug.LogError ("No file at path " + fullPath);
				return null;
			}
			string data;
			using ( StreamReader sr = new StreamReader (fullPath) ) {
				data = sr.ReadToEnd ();
			}
			data = data.Replace ("\n", "");
			// Each value is followed by a comma; the last one ends the data
			if ( data.EndsWith (",") ) data = data.Remove (data.Length - 1);
			string [] split = data.Split (new char[] { ',' });
			return split;
		}
	}
}
