using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorImportNamespaceAttribute : Attribute {
    /// <summary>
    /// Applied to the assembly and may be repeated, once for each namespace to import.
    /// </summary>
    public RazorImportNamespaceAttribute([NotNull] string name) {
      Name = name;
    }

    /// <summary>Namespace for '@import' directive</summary>
    [NotNull]
    public string Name { get; private set; }
  }
}
