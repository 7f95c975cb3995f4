/*
 * Lets a property grid hide properties whose visibility depends on another property's current
 * value. FilterablePropertyBase answers the ICustomTypeDescriptor calls a grid makes:
 * GetProperties drops each property whose DynamicPropertyFilterAttribute does not match, and every
 * other member forwards to TypeDescriptor with noCustomTypeDesc set to true, which reads the
 * type's plain metadata instead of calling back into this descriptor. The filter runs on each
 * call, so a grid sees a change of the controlling value when it asks for the properties again.
 */
namespace FamiliesSync
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    // Shows a property only while another property's value, as text, equals ShowOn.
    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicPropertyFilterAttribute : Attribute
    {
        public DynamicPropertyFilterAttribute(string propertyName, string showOn)
        {
            PropertyName = propertyName;
            ShowOn = showOn;
        }

        public string PropertyName { get; private set; }

        public string ShowOn { get; private set; }
    }

    // Base of objects whose properties carry DynamicPropertyFilterAttribute: the properties whose
    // filter does not hold are left out of what a grid is given.
    public abstract class FilterablePropertyBase : ICustomTypeDescriptor
    {
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The controlling property may be [Browsable(false)], so it is looked up among all.
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(this, true);
            PropertyDescriptor[] shown = TypeDescriptor.GetProperties(this, attributes, true).Cast<PropertyDescriptor>()
                .Where(pd =>
                {
                    DynamicPropertyFilterAttribute filter = (DynamicPropertyFilterAttribute)pd.Attributes[typeof(DynamicPropertyFilterAttribute)];
                    // Convert.ToString gives "" for null, so ShowOn "" matches an unset value, and
                    // an enum gives its name, e.g. Kind = Url matches ShowOn "Url". PropertyName
                    // must name a property of this object, or the lookup gives null.
                    return filter == null || Convert.ToString(all[filter.PropertyName].GetValue(this)) == filter.ShowOn;
                }).ToArray();
            return new PropertyDescriptorCollection(shown, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // A null array applies no attribute filter, but the DynamicPropertyFilter check still
            // runs.
            return GetProperties(null);
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }
    }
}
