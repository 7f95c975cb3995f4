// Stand-in for the commercial VisualHint SmartPropertyGrid control, built on the Windows Forms PropertyGrid:
// what the Windows Forms grid is given in place of the object, so that the SmartPropertyGrid
// attributes take effect (order, displayed values, validators).
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace VisualHint.SmartPropertyGrid
{
    internal class GridObject : ICustomTypeDescriptor
    {
        private readonly object target;
        private readonly PropertyGrid grid;

        public GridObject(object target, PropertyGrid grid)
        {
            this.target = target;
            this.grid = grid;
        }

        // The object's properties (through its own ICustomTypeDescriptor if it has one), ordered by
        // SortedCategory, then SortedProperty, then declaration.
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            GridProperty[] properties = TypeDescriptor.GetProperties(target, attributes).Cast<PropertyDescriptor>()
                .Select(pd => new GridProperty(pd, target, grid))
                .OrderBy(p => p.CategoryOrder).ThenBy(p => p.PropertyOrder).ToArray();
            // Mono's grid sorts categories and rows by their text in every sort mode. Leading
            // zero-width spaces, which are not drawn, make that sort give this order: the more
            // of them, the earlier.
            IGrouping<string, GridProperty>[] categories = properties.GroupBy(p => p.Category).ToArray();
            for (int c = 0; c < categories.Length; c++)
            {
                GridProperty[] rows = categories[c].ToArray();
                for (int r = 0; r < rows.Length; r++)
                {
                    rows[r].SetPlace(categories.Length - c, rows.Length - r);
                }
            }
            return new PropertyDescriptorCollection(properties, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(new Attribute[] { BrowsableAttribute.Yes });
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(target);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(target);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(target);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(target);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(target);
        }

        // None, so the grid starts on its first row.
        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(target, editorBaseType);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(target);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(target, attributes);
        }
    }

    // One property as the grid shows it: reads and writes go to the object's own descriptor.
    internal class GridProperty : PropertyDescriptor
    {
        private readonly PropertyDescriptor inner;
        private readonly object target;
        private readonly PropertyGrid grid;
        private readonly PropertyValidatorBase validator;
        private readonly TypeConverter converter;
        private string categoryPlace = "";
        private string rowPlace = "";

        public GridProperty(PropertyDescriptor inner, object target, PropertyGrid grid)
            : base(inner)
        {
            this.inner = inner;
            this.target = target;
            this.grid = grid;
            SortedCategoryAttribute category = (SortedCategoryAttribute)inner.Attributes[typeof(SortedCategoryAttribute)];
            SortedPropertyAttribute sorted = (SortedPropertyAttribute)inner.Attributes[typeof(SortedPropertyAttribute)];
            PropertyIdAttribute id = (PropertyIdAttribute)inner.Attributes[typeof(PropertyIdAttribute)];
            PropertyValidatorAttribute validatorAttribute = (PropertyValidatorAttribute)inner.Attributes[typeof(PropertyValidatorAttribute)];
            PropertyValueDisplayedAsAttribute displayedAs = (PropertyValueDisplayedAsAttribute)inner.Attributes[typeof(PropertyValueDisplayedAsAttribute)];
            CategoryOrder = category == null ? 0 : category.Order;
            PropertyOrder = sorted == null ? 0 : sorted.Order;
            Enumerator = new PropertyEnumerator(new Property(id == null ? 0 : id.Id, inner.Name));
            validator = validatorAttribute == null ? null : validatorAttribute.CreateValidator();
            converter = displayedAs == null ? inner.Converter : new DisplayedAsConverter(inner.PropertyType, displayedAs.DisplayedValues);
        }

        public int CategoryOrder { get; private set; }

        public int PropertyOrder { get; private set; }

        public PropertyEnumerator Enumerator { get; private set; }

        // Gives the number of leading zero-width spaces of the category and of the row.
        public void SetPlace(int category, int row)
        {
            categoryPlace = base.Category.Length == 0 ? "" : new string('\u200B', category);
            rowPlace = new string('\u200B', row);
        }

        public override string Category
        {
            get { return categoryPlace + base.Category; }
        }

        public override string DisplayName
        {
            get { return rowPlace + base.DisplayName; }
        }

        public override Type ComponentType
        {
            get { return inner.ComponentType; }
        }

        public override bool IsReadOnly
        {
            get { return inner.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return inner.PropertyType; }
        }

        public override TypeConverter Converter
        {
            get { return converter; }
        }

        public override object GetEditor(Type editorBaseType)
        {
            return inner.GetEditor(editorBaseType);
        }

        /// <summary>
        /// Like the other value members here, this passes target instead of the component it
        /// receives. The grid hands in the GridObject, because GetPropertyOwner returns it. A
        /// PropertyDescriptor of Windows Forms normally acts on the component it is given.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return inner.CanResetValue(target);
        }

        public override void ResetValue(object component)
        {
            inner.ResetValue(target);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return inner.ShouldSerializeValue(target);
        }

        public override object GetValue(object component)
        {
            return inner.GetValue(target);
        }

        // A value the validator refuses is not stored. A grid on screen tells the user why (the
        // Windows Forms grid of Mono shows no message for a failed set); otherwise the caller
        // gets the message in an exception.
        public override void SetValue(object component, object value)
        {
            // The value reaches the object's descriptor only after the validator accepts it. A
            // refused value leaves the property unchanged.
            if (validator != null && !validator.Check(Enumerator, value, true))
            {
                if (!grid.IsHandleCreated)
                {
                    throw new ArgumentException(PropertyValidatorBase.Message);
                }
                MessageBox.Show(grid, PropertyValidatorBase.Message, base.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            inner.SetValue(target, value);
        }
    }

    // Shows a bool or enum value by its PropertyValueDisplayedAs text. A [Flags] enum lists every
    // combination of its flags, shown as their texts joined by ", ".
    internal class DisplayedAsConverter : TypeConverter
    {
        private readonly Type type;
        private readonly object[] values;
        private readonly string[] texts;
        private readonly bool flags;

        public DisplayedAsConverter(Type type, string[] texts)
        {
            this.type = type;
            this.texts = texts;
            flags = type.IsDefined(typeof(FlagsAttribute), false);
            values = type == typeof(bool) ? new object[] { true, false } : Enum.GetValues(type).Cast<object>().ToArray();
        }

        private string Text(object value)
        {
            if (!flags)
            {
                int index = Array.IndexOf(values, value);
                return index >= 0 && index < texts.Length ? texts[index] : Convert.ToString(value);
            }
            long bits = Convert.ToInt64(value);
            return string.Join(", ", Enumerable.Range(0, values.Length)
                .Where(i => (bits & Convert.ToInt64(values[i])) != 0).Select(i => texts[i]));
        }

        private IEnumerable Standard()
        {
            if (!flags)
            {
                return values;
            }
            return Enumerable.Range(0, 1 << values.Length).Select(mask => Enum.ToObject(type,
                Enumerable.Range(0, values.Length).Where(i => (mask & (1 << i)) != 0).Sum(i => Convert.ToInt64(values[i]))));
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Standard().Cast<object>().ToArray());
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            foreach (object standard in Standard())
            {
                if (string.Equals(Text(standard), text.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return standard;
                }
            }
            // A text that matches no displayed text falls back to the type's own converter.
            return TypeDescriptor.GetConverter(type).ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == type)
            {
                return Text(value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
