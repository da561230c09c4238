using System.Collections.Generic;
using System.Xml.Serialization;
using FileJugglerCore.Variables;

namespace FileJugglerCore
{
	/// <summary>
	/// A class to hold all of the configuration data.
	/// </summary>
	public class ConfigurationData
	{
		public ConfigurationData()
		{
			// Lists start empty so callers and Save's count check never see null after
			// construction.
			Rules = new List<RuleItem>();
			UserVariables = new List<Variable>();
		}

		/// <summary>
		/// Each element name maps to one concrete type, so Rule and Group entries round-trip within
		/// the same list.
		/// </summary>
		[XmlArrayItem("Rule", typeof(Rule))]
		[XmlArrayItem("Group", typeof(RuleGroup))]
		public List<RuleItem> Rules { get; set; }

		public List<Variable> UserVariables { get; set; }
	}
}
