// Stand-in for the commercial VisualHint SmartPropertyGrid control, built on the Windows Forms PropertyGrid:
// the attributes the settings and dialog classes put on their properties.
using System;
using System.ComponentModel;

namespace VisualHint.SmartPropertyGrid
{
    // A category with its place among the categories; the grid shows Name.
    [AttributeUsage(AttributeTargets.Property)]
    public class SortedCategoryAttribute : CategoryAttribute
    {
        public SortedCategoryAttribute(string name, int order)
            : base(name)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    // The place of a property within its category.
    [AttributeUsage(AttributeTargets.Property)]
    public class SortedPropertyAttribute : Attribute
    {
        public SortedPropertyAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }

    // The Id that PropertyCreated handlers read from Property.Id.
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyIdAttribute : Attribute
    {
        public PropertyIdAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; private set; }
    }

    // Texts shown in place of the values of a bool (true, false) or enum (in value order).
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyValueDisplayedAsAttribute : Attribute
    {
        public PropertyValueDisplayedAsAttribute(string[] displayedValues)
        {
            DisplayedValues = displayedValues;
        }

        public string[] DisplayedValues { get; private set; }
    }

    // Accepted only: the Windows Forms grid has one editor per type.
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyFeelAttribute : Attribute
    {
        public PropertyFeelAttribute(string feelName)
        {
        }
    }

    // Accepted only, like PropertyFeelAttribute.
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyLookAttribute : Attribute
    {
        public PropertyLookAttribute(Type lookType)
        {
        }
    }

    public class PropertyCheckboxLook
    {
    }

    // The validator the grid runs on a value the user enters; args go to its constructor.
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyValidatorAttribute : Attribute
    {
        public PropertyValidatorAttribute(Type validatorType, params object[] args)
        {
            ValidatorType = validatorType;
            Arguments = args;
        }

        public Type ValidatorType { get; private set; }

        public object[] Arguments { get; private set; }

        internal PropertyValidatorBase CreateValidator()
        {
            return (PropertyValidatorBase)Activator.CreateInstance(ValidatorType, Arguments);
        }
    }
}
