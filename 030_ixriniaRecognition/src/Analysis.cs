// RecognitionEngine.TracingAndNestedTypes.cs and SidFind.cs import ixrinia.Analysis; the tracing they do goes through
// TraceWriter (ixrinia.Utilities) and no type of the namespace is used, so it is declared empty.
namespace ixrinia.Analysis
{
}
