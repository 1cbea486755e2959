/*
 * Builds display text from a label and an operation name: the label alone when the operation is
 * null or unnamed, the name alone when the label is empty, and otherwise text such as "Undo -
 * Move".
 */
namespace CysaTor. Entities. Operations
{
    public static class UndoableOperationUIHelper
    {
        public static string GetText (IUndoableOperation operation, string label)
        {
            if ((operation == null) ||
                (string. IsNullOrEmpty (operation. Name))) {
                string result = (label ?? string. Empty);
                return result;
            }

            if (string. IsNullOrEmpty (label)) {
                return operation. Name;
            } else {
                return string. Format (label + " - {0}", operation. Name);
            }
        }
    }
}
