/*
 * Contract that asks whether a given window is currently open.
 */
namespace FastFotoCore.Ui.UiInterface
{
    public interface IUiWindowFacade
    {
        bool IsWindowOpen(IWindow window);
    }
}
