using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// Razor attribute for plugin inspection scripts.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class RazorWriteMethodParameterAttribute : Attribute {
  }
}
