/*
 * Shared base for date variables whose output format the user assembles from pattern pieces. The
 * pieces live in a CustomDateVariableFormat: FormatPattern reads and writes its list directly,
 * GetFormat joins the pieces, and SetDefaultConfiguration seeds them.
 */
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    public abstract class CustomDateVariable : Variable, IVariableDefaultConfiguration
    {
        protected CustomDateVariableFormat customDateVariableFormat = new CustomDateVariableFormat();

        public CustomDateVariable()
        {
            // Marked user-creatable; unlike the system variables, no fixed Id is assigned here.
            Type = VariableType.UserCreatable;
        }

        public System.Collections.Generic.List<string> FormatPattern
        {
            get
            {
                return customDateVariableFormat.FormatPattern;
            }
            set
            {
                customDateVariableFormat.FormatPattern = value;
            }
        }

        protected string GetFormat()
        {
            return customDateVariableFormat.GetFormat();
        }


        protected CustomDateVariable DeepClone()
        {
            var clone = (CustomDateVariable)this.MemberwiseClone();
            // MemberwiseClone alone would leave both copies sharing one format object, so the
            // format is cloned as well.
            clone.customDateVariableFormat = (CustomDateVariableFormat)customDateVariableFormat.Clone();
            return clone;
        }


        /// <summary>
        /// Set any preset default values
        /// </summary>
        public void SetDefaultConfiguration()
        {
            customDateVariableFormat.SetDefaultConfiguration();
        }
    }
}
