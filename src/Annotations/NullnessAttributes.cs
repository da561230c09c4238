using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// The value is never null.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
  public sealed class NotNullAttribute : Attribute {
  }

  /// <summary>
  /// The value may be null.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
  public sealed class CanBeNullAttribute : Attribute {
  }
}
