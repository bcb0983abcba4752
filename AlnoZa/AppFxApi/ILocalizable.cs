namespace AlnoZa.AppFxApi
{
    /// <summary>
    /// A window whose texts follow the user's language and whose look follows the system theme.
    /// </summary>
    public interface ILocalizable
    {
        void BeforeSetCulture();
        void SetCulture(string culture);
        void AfterSetCulture();
        void OnSystemThemeChanged(bool visualStylesEnabled);
    }

    /// <summary>
    /// The list of windows that a language switch is applied to.
    /// </summary>
    public interface ILocalizedFormList
    {
        void Add(ILocalizable item);
    }
}
