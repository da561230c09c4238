using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// ASP attribute value should be in the relative format: '~/page', while the referenced 
  /// file should lie under the same directory subtree: 'Property' 
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class AspRequiredAttributeAttribute : Attribute {
    /// <summary>
    /// The attribute name is stored as given; this constructor does no null check, so the NotNull
    /// contract rests on the caller.
    /// </summary>
    public AspRequiredAttributeAttribute([NotNull] string attribute) {
      Attribute = attribute;
    }

    /// <summary>
    /// The setter is private, so the value is fixed once the attribute is constructed.
    /// </summary>
    [NotNull] 
    public string Attribute { get; private set; }
  }
}
