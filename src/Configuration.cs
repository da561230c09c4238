/*
 * Loads and saves the application's configuration as XML in a per-user application data folder.
 * The constructor builds one XmlSerializer for ConfigurationData and registers the rule, group,
 * watch-directory, action, condition and variable types, so polymorphic members can be serialized
 * and read back. Save writes to a uniquely named temporary file and reads it back. It replaces the
 * live file only when the reread rule count matches. That replace step and Load both run under a
 * FileMutex keyed on the live file path, so they cannot interleave between processes.
 * MigrateFromV2 seeds the live file from the older folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;

namespace FileJugglerCore
{
	/// <summary>
	/// Raised by WriteConfigFile and by Save's final copy step, wrapping the underlying I/O or
	/// serialization error.
	/// </summary>
	public class ConfigurationWriteException : Exception
	{
		public ConfigurationWriteException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Raised by ReadConfigFile for any failure; its message is the wrapped exception's message.
	/// </summary>
	public class ConfigurationReadException : Exception
	{
		public ConfigurationReadException(Exception innerException) : base(innerException.Message, innerException)
		{
		}
	}

	/// <summary>
	/// A class to contain all of the configuration data of FileJuggler.
	/// </summary>
	public class Configuration
	{
		private const string DefaultNamespace = "http://www.filejuggler.com/FileJugglerConfiguration/2.1";
		private readonly XmlSerializer configFileXmlSerializer;

		/// <summary>
		/// The live file sits inside ConfigurationPath and is resolved once per instance.
		/// </summary>
		private readonly string configurationFilePath = Path.Combine(ConfigurationPath, "Config.xml");

		public Configuration(VariableEnumerator variables, ConditionEnumerator conditions, ActionEnumerator actions)
		{
			// The folder is created up front so later temp and live file writes find a parent
			// directory.
			if (Directory.Exists(ConfigurationPath) == false)
				Directory.CreateDirectory(ConfigurationPath);

			var extraTypes = new List<Type>();

			extraTypes.Add(typeof(Rule));
			extraTypes.Add(typeof(RuleGroup));

			// The enumerators yield Type objects; XmlSerializer must be given every concrete
			// subtype it may meet in polymorphic members, or serializing one it doesn't know
			// fails.
			foreach (var item in actions)
				extraTypes.Add(item);

			foreach (var item in conditions)
				extraTypes.Add(item);

			extraTypes.Add(typeof(WatchDirectory));

			foreach (var item in variables.Types)
				extraTypes.Add(item);

			var xRoot = new XmlRootAttribute();
			xRoot.ElementName = "FileJugglerConfiguration";
			xRoot.Namespace = DefaultNamespace;
			// The root element name and namespace are fixed here, so a file is read only if it
			// carries the same root and namespace.
			configFileXmlSerializer = new XmlSerializer(typeof(ConfigurationData), null, extraTypes.ToArray(), xRoot, DefaultNamespace);
		}


		public static string ConfigurationPathV2 => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FileJuggler2");
		public static string ConfigurationPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FileJuggler3");


		/// <summary>
		/// Resets the configuration to factory settings.
		/// </summary>
		public void RemoveConfiguration()
		{
			File.Delete(configurationFilePath);
		}

		public bool ConfigurationExists => File.Exists(configurationFilePath);

		/// <summary>
		/// Saves the configuration.
		/// </summary>
		public void Save(ConfigurationData configurationData)
		{
			// The GUID in the name keeps concurrent saves from writing the same temp file.
			var tempFilePath = Path.Combine(ConfigurationPath, "Config-" + Guid.NewGuid() + ".xml");

			WriteConfigFile(configurationData, tempFilePath);

			// Reading the temp file back checks that it deserializes; a read failure throws
			// ConfigurationReadException before the live file is touched.
			var checkConfigData = ReadConfigFile(tempFilePath);
			// When the counts differ, nothing is copied and the temp file stays on disk.
			if (checkConfigData.Rules.Count == configurationData.Rules.Count)
			{
				//Now move the file only after is has properly been written
				var fileMutex = new FileMutex(configurationFilePath);
				fileMutex.TakeAndRun(() =>
				{
					try
					{
						// Overwrite is true, so an existing live file is replaced; the temp file
						// is deleted only after the copy succeeded.
						File.Copy(tempFilePath, configurationFilePath, true);
						File.Delete(tempFilePath);
					}
					catch (Exception ex)
					{
						throw new ConfigurationWriteException("Could not activate temporary configuration file path", ex);
					}
				});
			}
		}

		public void MigrateFromV2()
		{
			var cfgv2 = Path.Combine(ConfigurationPathV2, "Config.xml");
			if (File.Exists(cfgv2))
				File.Copy(cfgv2, configurationFilePath, false);
		}

		/// <summary>
		/// Loads the configuration.
		/// </summary>
		public ConfigurationData Load()
		{
			// Assigned inside the lambda and returned after TakeAndRun completes; a missing or
			// unreadable file surfaces as ConfigurationReadException.
			ConfigurationData configurationData = null;
			var fileMutex = new FileMutex(configurationFilePath);
			fileMutex.TakeAndRun(() =>
			{
				configurationData = ReadConfigFile(configurationFilePath);
			});
			return configurationData;
		}

		public void WriteConfigFile(ConfigurationData configurationData, string saveFilePath)
		{
			FileStream fs = null;
			try
			{
				// FileMode.Create truncates any existing file at this path.
				fs = new FileStream(saveFilePath, FileMode.Create);
				TextWriter writer = new StreamWriter(fs);
				configFileXmlSerializer.Serialize(writer, configurationData);
			}
			catch (Exception ex)
			{
				throw new ConfigurationWriteException("Could not write configuration file", ex);
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}

		public ConfigurationData ReadConfigFile(string readFilePath)
		{
			ConfigurationData configurationData;
			FileStream fs = null;
			try
			{
				// FileShare.Read lets other readers open the file at the same time but blocks
				// writers while it is open.
				fs = new FileStream(readFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

				configurationData = (ConfigurationData)configFileXmlSerializer.Deserialize(fs);
			}
			catch (Exception ex)
			{
				throw new ConfigurationReadException(ex);
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
			return configurationData;
		}
	}
}
