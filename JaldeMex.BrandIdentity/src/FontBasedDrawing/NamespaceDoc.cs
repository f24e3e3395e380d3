namespace JaldeMex.BrandIdentity.FontBasedDrawing
{
    /// <summary>
    /// The font-based drawings of the brand identity. The library ships none of its own; the
    /// namespace is imported by the app.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    public static class NamespaceDoc
    {
    }
}
