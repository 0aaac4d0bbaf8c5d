/*
 * Keeps exercise templates in a dictionary keyed by template Id, with lookups that return null on
 * a miss and an add that keeps the first template for a given Id. The static load and save methods
 * move the whole set to and from an XML array whose root element is ExercisesDB. Loading reads
 * plain XML in the Unity editor or for TM exercises, and otherwise decrypts the file to a string
 * first. Both load paths deserialize with DTD processing prohibited and no resolver.
 */
namespace TellaDor.Configuration
{
	#region Using Directives

	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using System.Xml.Serialization;
	using UnityEngine;
	using System.IO;
	using TellaDor.Encrypter;

	#endregion

	/// <summary>
	/// This class contains the database of the exercise
	/// templates. It provides some functions to load and
	/// save it, as well as some accessors to the values.
	/// </summary>
	public class ExerciseTemplateDB
	{
		#region private properties.

		/// <summary>
		/// A dictionary containing the exercise templates
		/// </summary>
		private readonly Dictionary<string, ExerciseTemplate> _exerciseTemplates;

		#endregion

		public ExerciseTemplateDB()
		{
			_exerciseTemplates = new Dictionary<string, ExerciseTemplate>();
		}

		/// <summary>
		/// The given dictionary is used as is, not copied, so changes made through either reference
		/// are seen by both.
		/// </summary>
		public ExerciseTemplateDB(Dictionary<string, ExerciseTemplate> exerciseTemplates)
		{
			_exerciseTemplates = exerciseTemplates;
		}

		public ExerciseTemplate GetTemplate(string id)
		{
			if (_exerciseTemplates.ContainsKey(id))
			{
				return _exerciseTemplates[id];
			}

			return null;
		}

		/// <summary>
		/// Returns whichever value Dictionary enumerates first, an order the type does not
		/// guarantee, after copying all values into an array.
		/// </summary>
		public ExerciseTemplate GetTemplate()
		{
			if (_exerciseTemplates.Count > 0)
			{
				return _exerciseTemplates.Values.ToArray()[0];
			}

			return null;
		}

		/// <summary>
		/// A template whose Id is already present is silently ignored, so the first one added wins.
		/// </summary>
		public void AddTemplate(ExerciseTemplate template)
		{
			if (_exerciseTemplates.ContainsKey(template.Id))
			{
				return;

			}

			_exerciseTemplates.Add(template.Id, template);
		}

		public bool RemoveTemplate(string id)
		{
			return _exerciseTemplates.Remove(id);
		}

		public bool RemoveTemplate(ExerciseTemplate template)
		{
			return _exerciseTemplates.Remove(template.Id);
		}

		public static ExerciseTemplateDB LoadExerciseTemplateFile(string exerciseTemplateFilePath, bool isTmExercise)
		{
			ExerciseTemplate[] loadedTemplates;
			// With DtdProcessing.Prohibit the reader throws on any DOCTYPE, and a null XmlResolver
			// stops external resources from being fetched.
			var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

			// If we are in Editor this is not necessary
			// everything is encrypted
			if (Application.isEditor || isTmExercise)
			{
				// The using declaration closes the stream also when deserialization throws.
				using var xmlStream = new FileStream(exerciseTemplateFilePath, FileMode.Open, FileAccess.Read);

				var serializer = new XmlSerializer(typeof(ExerciseTemplate[]), new XmlRootAttribute { ElementName = "ExercisesDB" });
				loadedTemplates = serializer.Deserialize(XmlReader.Create(xmlStream, readerSettings)) as ExerciseTemplate[];
				xmlStream.Close();
			}
			else // Other way we need to decrypt.
			{
				// Outside the editor the file holds encrypted XML, decrypted whole into memory
				// before parsing.
				var decryptedContent = Encryption.ReadEncryptedFile_ToString(exerciseTemplateFilePath);

				var xmlStream = new StringReader(decryptedContent);

				var serializer = new XmlSerializer(typeof(ExerciseTemplate[]), new XmlRootAttribute { ElementName = "ExercisesDB" });
				loadedTemplates = serializer.Deserialize(XmlReader.Create(xmlStream, readerSettings)) as ExerciseTemplate[];
				xmlStream.Close();
			}

			var exerciseTemplates = new Dictionary<string, ExerciseTemplate>(loadedTemplates.Length);
			for (var i = 0; i < loadedTemplates.Length; i++)
			{
				var template = loadedTemplates[i];
				// Unlike AddTemplate, Dictionary.Add throws ArgumentException when the file holds
				// two templates with the same Id.
				exerciseTemplates.Add(template.Id, template);
			}

			return new ExerciseTemplateDB(exerciseTemplates);
		}

		public static void SaveExerciseTemplateFile(ExerciseTemplateDB db, string configFilePath)
		{
			// FileMode.Create truncates an existing file, so the previous contents are replaced
			// entirely.
			var stream = new FileStream(configFilePath, FileMode.Create);

			var serializer = new XmlSerializer(typeof(ExerciseTemplate[]), new XmlRootAttribute { ElementName = "ExercisesDB" });
			// Saves the plain XML that the editor and TM load path reads; template order follows
			// dictionary enumeration.
			serializer.Serialize(stream, db._exerciseTemplates.Select(entry => entry.Value).ToArray());
			stream.Flush();
			stream.Close();
		}
	}
}
