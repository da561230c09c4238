using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class RazorWriteMethodAttribute : Attribute {
  }
}
