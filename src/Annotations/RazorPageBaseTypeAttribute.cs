using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorPageBaseTypeAttribute : Attribute {
    /// <summary>
    /// Leaves PageName null, which the CanBeNull marker on that property allows.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType) {
      BaseType = baseType;
    }

    /// <summary>
    /// PageName may be null here as well; only BaseType is marked NotNull.
    /// </summary>
    public RazorPageBaseTypeAttribute([NotNull] string baseType, string pageName) {
      BaseType = baseType;
      PageName = pageName;
    }

    /// <summary>Type of the Razor base class</summary>
    [NotNull]
    public string BaseType { get; private set; }

    /// <summary>Name of the Rage page template</summary>
    [CanBeNull]
    public string PageName { get; private set; }
  }
}
