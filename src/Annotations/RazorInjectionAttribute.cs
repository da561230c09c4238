using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorInjectionAttribute : Attribute {
    /// <summary>
    /// Both values are stored exactly as passed; there is no validation or null check.
    /// </summary>
    public RazorInjectionAttribute([NotNull] string type, [NotNull] string fieldName) {
      Type = type;
      FieldName = fieldName;
    }

    /// <summary>Type keyword for '@inject' directive</summary>
    [NotNull]
    public string Type { get; private set; }

    /// <summary>Field name for '@inject' directive</summary>
    [NotNull]
    public string FieldName { get; private set; }
  }
}
