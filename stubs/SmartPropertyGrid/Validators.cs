// Stand-in for the commercial VisualHint SmartPropertyGrid control, built on the Windows Forms PropertyGrid:
// the validators the grid runs before it stores a value.
using System.Collections;

namespace VisualHint.SmartPropertyGrid
{
    public abstract class PropertyValidatorBase
    {
        // The reason of the last refusal, shown to the user.
        public static string Message { get; set; } = "";

        // Returns false to refuse value.
        public abstract bool Check(PropertyEnumerator propEnum, object value, bool modify);
    }

    // Refuses values below min or above max.
    public class PropertyValidatorMinMax : PropertyValidatorBase
    {
        private readonly object min;
        private readonly object max;

        public PropertyValidatorMinMax(object min, object max)
        {
            this.min = min;
            this.max = max;
        }

        public override bool Check(PropertyEnumerator propEnum, object value, bool modify)
        {
            Message = "";
            if (Comparer.Default.Compare(value, min) < 0 || Comparer.Default.Compare(value, max) > 0)
            {
                Message = string.Format("The value must be between {0} and {1}", min, max);
            }
            return Message.Length == 0;
        }
    }
}
