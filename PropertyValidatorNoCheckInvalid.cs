/*
 * Fails validation when a checkbox flags value is zero, meaning nothing is checked, as for
 * Settings.DeviceTypes; null passes.
 */
namespace FamiliesSync
{
    using VisualHint.SmartPropertyGrid;

    public class PropertyValidatorNoCheckInvalid : PropertyValidatorBase
    {
        public override bool Check(PropertyEnumerator propEnum, object value, bool modify)
        {
            // Cleared first so a message from an earlier failed check cannot linger.
            PropertyValidatorBase.Message = "";
            if (value == null)
            {
                return true;
            }
            if ((int)value == 0)
            {
                PropertyValidatorBase.Message = "You must check at least one item";
            }
            return (PropertyValidatorBase.Message.Length == 0);
        }
    }
}
