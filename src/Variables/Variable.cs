using System;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables
{
    /// <summary>
    /// Reflective attribute helper methods
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// Gets the ClassName attribute name
        /// </summary>
        /// <param name="variableType"></param>
        /// <returns></returns>
        public static string GetName(Type variableType)
        {
            var attributes = variableType.GetCustomAttributes(typeof(Attributes.ClassName), true);
            if (attributes.Length > 0)
            {
                return ((Attributes.ClassName)attributes[0]).Name;
            }
            return null;
        }

        /// <summary>
        /// Gets the Group name of the variable
        /// </summary>
        /// <param name="variableType"></param>
        /// <returns></returns>
        public static string GetGroupName(Type variableType)
        {
            var attributes = variableType.GetCustomAttributes(typeof(Attributes.ClassGroupName), true);
            if (attributes.Length > 0)
            {
                return ((Attributes.ClassGroupName)attributes[0]).Group;
            }
            return null;
        }

        /// <summary>
        /// Gets the order priority of the variable, lower order means this variable should ideally be ran first
        /// </summary>
        /// <param name="variableType"></param>
        /// <returns></returns>
        public static int GetOrder(Type variableType)
        {
            var attributes = variableType.GetCustomAttributes(typeof(Attributes.ClassOrder), true);
            if (attributes.Length > 0)
            {
                return ((Attributes.ClassOrder)attributes[0]).Order;
            }
            // Types without an order attribute sort after all ordered ones.
            return int.MaxValue;
        }
    }

    /// <summary>
    /// When implemented in a derived Variable class it will call SetDefaultConfiguration when instantiating the class in the EnumerateVariables
    /// </summary>
    internal interface IVariableDefaultConfiguration
    {
        void SetDefaultConfiguration();
    }

    /// <summary>
    /// Methods associated to parsing variable identifiers in strings, and also for replacing those identifiers
    /// with the actual content of the variable.
    /// </summary>
    public static class VariableHandler
    {
        /// <summary>
        /// Enumerates variable ids found in the given string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static System.Collections.Generic.IEnumerable<Guid> ParseVariablesInString(string input)
        {
            // Null or empty input yields no ids.
            if (string.IsNullOrEmpty(input))
            {
                yield break;
            }

            // Variables are embedded as |guid|; splitting on the bar leaves each guid as its own
            // element, and plain text pieces that do not parse are ignored.
            var elements = input.Split('|');

            foreach (string e in elements)
            {
                if (e != "" && Guid.TryParse(e, out Guid result))
                {
                    yield return result;
                }
            }
        }

        /// <summary>
        /// Processes the given input, substituting the variable Ids with the actual variable.Content
        /// </summary>
        /// <param name="input"></param>
        /// <param name="ruleFileInformation"></param>
        /// <returns></returns>
        public static string InsertVariableContent(string input, RuleFileInformation ruleFileInformation)
        {
            var output = input;

            foreach (var variableId in ParseVariablesInString(input))
            {
                try
                {
                    // Missing variables surface as KeyNotFoundException and are rewrapped with a
                    // hint about IUsesVariables.
                    var variable = ruleFileInformation.GetVariableWithContent(variableId);

                    // A guid that appears several times gives several iterations, but the first
                    // Replace already handles every occurrence.
                    output = output.Replace("|" + variableId.ToString() + "|", variable.Content);
                }
                catch (System.Collections.Generic.KeyNotFoundException e)
                {
                    throw new System.Exception("Variable content not found, does Action implement IUsesVariables correctly?", e);
                }
            }

            return output;
        }
    }

    /// <summary>
    /// Helper class to enumerate through all variable derived classes in the FileJugglerCore assembly
    /// </summary>
    public class VariableEnumerator : System.Collections.Generic.IEnumerable<Variable>
    {
        readonly System.Collections.Generic.List<Variable> variables = new System.Collections.Generic.List<Variable>();

        readonly System.Collections.Generic.List<Type> variableTypes = new System.Collections.Generic.List<Type>();

        /// <summary>
        /// Instantiates the VariableEnumerator and enumerates all Variables
        /// </summary>
        public VariableEnumerator()
        {
            EnumerateVariables();
        }

        /// <summary>
        /// Creates one instance of every concrete Variable subclass in this assembly via its
        /// parameterless constructor, so every subclass needs one.
        /// </summary>
        void EnumerateVariables()
        {
            // make sure all variables are enumerated along with their types, then add them to a collection of type Variable

            // Get the assembly the Variable class resides in
            var assembly = System.Reflection.Assembly.GetAssembly(typeof(Variable));

            var types = assembly.GetTypes();
            var concreteTypes = System.Linq.Enumerable.Where(types, t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(Variable)));
            foreach (var concreteVariableType in concreteTypes)
            {
                variableTypes.Add(concreteVariableType);

                Variable el = (Variable)Activator.CreateInstance(concreteVariableType);

                if (el is IVariableDefaultConfiguration variableDefaultConfiguration)
                {
                    variableDefaultConfiguration.SetDefaultConfiguration();
                }

                // A user defined variable must set its Id in its constructor or default
                // configuration, otherwise enumeration fails.
                if (el.Type == VariableType.UserDefined && el.Id == Guid.Empty)
                {
                    throw new Exception("Variable not assigned Guid");
                }

                variables.Add(el);
            }

            // ContentOccurrence is listed as a type but no instance of it is created here.
            variableTypes.Add(typeof(Variables.FileContents.ContentOccurrence));
        }

        /// <summary>
        /// Returns an IEnumerable collection of all Variable derived Types
        /// </summary>
        public System.Collections.Generic.IEnumerable<Type> Types
        {
            get
            {
                return variableTypes;
            }
        }

        /// <summary>
        /// Returns an IEnumerable collection of all Variables
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IEnumerator<Variable> GetEnumerator()
        {
            return variables.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Variable : ICloneable
    {
        /// <summary>
        /// Gets/sets the title of the variable
        /// </summary>
        [XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// Gets/Sets the variable Guid
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// Gets/Sets the type of variable
        /// </summary>
        [XmlIgnore]
        public VariableType Type { get; set; }

        /// <summary>
        /// Gets/Sets the contents of the variable
        /// </summary>
        [XmlIgnore]
        public string Content { get; protected set; }

        /// <summary>
        /// Gets whether the variable has been successfully called to GetContent
        /// </summary>
        [XmlIgnore]
        public bool HasContent { get; private set; }

        /// <summary>
        /// Calls the sub GetContentProtected to retrieve the variable content
        /// </summary>
        /// <param name="ruleFileInformation"></param>
        public void GetContent(RuleFileInformation ruleFileInformation)
        {
            // HasContent records only whether the last call succeeded; Content may still hold a
            // value from an earlier call.
            HasContent = GetContentProtected(ruleFileInformation);
        }

        /// <summary>
        /// Returns the stored title text if exists else reflectively returns the attribute value
        /// </summary>
        public string TitleOrName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Title))
                {
                    return this.Title;
                }
                else
                {
                    return AttributeHelper.GetName(this.GetType());
                }
            }
        }

        /// <summary>
        /// Derived classes implement this to set the content of the variable
        /// </summary>
        /// <param name="ruleFileInformation"></param>
        /// <returns></returns>
        protected abstract bool GetContentProtected(RuleFileInformation ruleFileInformation);

        /// <summary>
        /// Performs a shallow copy of this variable
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();
    }
}
