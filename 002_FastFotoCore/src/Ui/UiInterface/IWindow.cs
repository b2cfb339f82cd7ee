/*
 * Window contract: show it with parameters, show a view inside it, hide it, and react to close
 * attempts.
 */
namespace FastFotoCore.Ui.UiInterface
{
    /// <summary>
    /// Представляет окно приложения.
    /// </summary>
    public interface IWindow
    {
        void Show(params object[] windowParams);

        void ShowView(IView view, params object[] viewParams);

        void Hide();
 
        void OnTryingClose();
    }
}
