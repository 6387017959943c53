namespace Autodesk.Dorvanex.Diagnostics
{
    /// <summary>
    ///     The level of the api a log item describes (stored lowercased under "api_level").
    /// </summary>
    public enum ApiLevel
    {
        Primary
    }

    /// <summary>
    ///     The scope of the api a log item describes (stored as named under "api_scope").
    /// </summary>
    public enum ApiScope
    {
        F
    }
}
