using System;

namespace FileJugglerCore.Annotations {
  /// <summary>
  /// ASP system types usually receive different kinds of strings typed in HTML markup. 
  /// E.g.: '&lt;asp:Button runat="server" SkinID="CommandButton"/&gt;'
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class AspTypePropertyAttribute : Attribute {
    /// <summary>
    /// Set only by the constructor; read-only to users of the attribute.
    /// </summary>
    public bool CreateConstructorReferences { get; private set; }

    /// <summary>
    /// A required flag with no default, so every usage has to state it explicitly.
    /// </summary>
    public AspTypePropertyAttribute(bool createConstructorReferences) {
      CreateConstructorReferences = createConstructorReferences;
    }
  }
}
