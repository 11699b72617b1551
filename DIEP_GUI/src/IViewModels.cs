/*
 * Declares a view-model contract with readable and writable integer render dimensions.
 */
namespace DIEP_GUI
{
    public interface IViewModels
    {
        int RenderWidth { get; set; }
        int RenderHeight { get; set; }
    }
}
