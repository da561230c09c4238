using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public sealed class RazorDirectiveAttribute : Attribute {
    /// <summary>
    /// The directive text is stored as given and may be repeated on the same assembly.
    /// </summary>
    public RazorDirectiveAttribute([NotNull] string directive) {
      Directive = directive;
    }

    /// <summary>Directive for '@directive' directive (o_O)</summary>
    [NotNull]
    public string Directive { get; private set; }
  }
}
