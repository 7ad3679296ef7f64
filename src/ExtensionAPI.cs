namespace nFExtensionAPI
{
    // The extension API that JavaScriptHost exposes to scripts as "nFinance" and "Forms".
    // Nothing in the project calls a member of either, so they hold none.
    public class ExtensionAPI
    {
    }

    public class FormsAPI
    {
    }
}
