using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class RazorLayoutAttribute : Attribute {
  }
}
