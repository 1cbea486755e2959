// UI/Text/TextChunk.cs imports this namespace; it holds no type yet.
namespace CysaTor.Diagnostics
{
}
