/*
 * Three component-model attributes that take an SR resource key and show the text SR.GetString
 * returns for it.
 */
namespace FamiliesSync
{
    using System;
    using System.ComponentModel;

    // Category, display name and description given as SR resource keys.
    [AttributeUsage(AttributeTargets.All)]
    public class SRCategoryAttribute : CategoryAttribute
    {
        public SRCategoryAttribute(string key)
            : base(key)
        {
        }

        /// <summary>
        /// CategoryAttribute calls this the first time Category is read and keeps the result; a
        /// null result leaves the key as the category.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return SR.GetString(value);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SRDisplayNameAttribute : DisplayNameAttribute
    {
        public SRDisplayNameAttribute(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Looked up on each read, unlike the category, which the base class caches.
        /// </summary>
        public override string DisplayName
        {
            get { return SR.GetString(DisplayNameValue); }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class SRDescriptionAttribute : DescriptionAttribute
    {
        public SRDescriptionAttribute(string key)
            : base(key)
        {
        }

        public override string Description
        {
            get { return SR.GetString(DescriptionValue); }
        }
    }
}
