// Stand-in for SharePoint 2010, which can't run here: the farm, its web applications and the
// objects persisted under them, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Marks a field that is stored with its object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class PersistedAttribute : Attribute { }

    /// <summary>
    /// An object stored as a named child of its parent. Update stores a copy, GetChild returns a
    /// copy of the stored one, so only what is updated is kept.
    /// </summary>
    public class SPPersistedObject
    {
        private Dictionary<string, SPPersistedObject> children = new Dictionary<string, SPPersistedObject>();

        public SPPersistedObject() { }

        public SPPersistedObject(string name, SPPersistedObject parent)
        {
            Name = name;
            Parent = parent;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public string Name { get; }

        public SPPersistedObject Parent { get; }

        public virtual void Update()
        {
            if (Parent != null)
            {
                Parent.children[Name] = (SPPersistedObject)MemberwiseClone();
            }
        }

        public T GetChild<T>(string name) where T : SPPersistedObject
        {
            SPPersistedObject child;
            return children.TryGetValue(name, out child) ? (T)child.MemberwiseClone() : null;
        }

        public virtual void Delete()
        {
            if (Parent != null)
            {
                Parent.children.Remove(Name);
            }
        }

        public virtual void Unprovision() { }
    }

    public class SPFarm
    {
        /// <summary>
        /// The farm that the site and the web application selector work on.
        /// </summary>
        public static SPFarm Local { get; } = new SPFarm();

        public SPServiceCollection Services { get; } = new SPServiceCollection { new SPWebService() };

        public List<SPWebApplication> WebApplications { get; } = new List<SPWebApplication>();
    }

    public class SPServiceCollection : List<object>
    {
        public T GetValue<T>()
        {
            return this.OfType<T>().FirstOrDefault();
        }
    }

    public class SPWebService
    {
        /// <summary>
        /// There is no web.config here: the modifications stay in their web application's list.
        /// </summary>
        public void ApplyWebConfigModifications() { }
    }

    /// <summary>
    /// A web application of the farm, with its root site collection.
    /// </summary>
    public class SPWebApplication : SPPersistedObject
    {
        public SPWebApplication(string name, SPFarm farm) : base(name, null)
        {
            Farm = farm;
            Sites = new List<SPSite> { new SPSite(this) };
            farm.WebApplications.Add(this);
        }

        public SPFarm Farm { get; }

        public List<SPSite> Sites { get; }

        public SPFeatureCollection Features { get; } = new SPFeatureCollection();

        public SPPeoplePickerSettings PeoplePickerSettings { get; } = new SPPeoplePickerSettings();

        public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();
    }

    public class SPPeoplePickerSettings
    {
        public bool OnlySearchWithinSiteCollection { get; set; }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection
        }

        public string Path { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
    }
}
