// Applications/Moem/UI/WindowsForms/FontForm.cs imports this namespace; it holds no type yet.
namespace CysaTor.UI.Framework.Processes
{
}
