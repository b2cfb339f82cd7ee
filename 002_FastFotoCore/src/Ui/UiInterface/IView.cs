namespace FastFotoCore.Ui.UiInterface
{
    /// <summary>
    /// Представление внутри окна приложения.
    /// </summary>
    public interface IView
    {
        void Show(params object[] parameters);
    }
}
