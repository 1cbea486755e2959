// Applications/Moem/UI/WindowsForms/OptionsForm.cs imports this namespace; it holds no type yet.
namespace CysaTor.Applications.Moem.UI.WindowsForms.Dock
{
}
