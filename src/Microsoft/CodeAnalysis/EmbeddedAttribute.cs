namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// An attribute that can be embedded in indirect dependencies to embed, rather than reference.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
