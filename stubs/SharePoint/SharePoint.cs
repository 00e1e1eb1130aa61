// Stand-in for SharePoint 2010, which can't run here: features, their receivers, and the context
// of a request.
using System;
using System.Collections.ObjectModel;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    /// <summary>
    /// An activated feature: its definition's Id and the object it is activated on.
    /// </summary>
    public class SPFeature
    {
        public SPFeature(object parent, Guid definitionId)
        {
            Parent = parent;
            DefinitionId = definitionId;
        }

        public object Parent { get; }

        public Guid DefinitionId { get; }
    }

    public class SPFeatureCollection : Collection<SPFeature> { }

    public static class SPSecurity
    {
        /// <summary>
        /// There are no users here to elevate: the code runs as it is.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action secureCode)
        {
            secureCode();
        }
    }

    /// <summary>
    /// The site and web of the current request, set by the site for each request (and by tests).
    /// </summary>
    public class SPContext
    {
        [ThreadStatic]
        private static SPContext current;

        public static SPContext Current
        {
            get { return current; }
            set { current = value; }
        }

        public SPSite Site { get; set; }

        public SPWeb Web { get; set; }
    }

    public class SPSite : IDisposable
    {
        public SPSite(SPWebApplication webApplication)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; }

        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>
        /// The root site lives as long as its web application here: there is nothing to release.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>
    /// A web as the current user sees it: the user's admin rights on it.
    /// </summary>
    public class SPWeb
    {
        public bool UserIsSiteAdmin { get; set; }

        public bool UserIsWebAdmin { get; set; }
    }
}

namespace Microsoft.SharePoint.Security
{
    // Imported by 003's feature receiver, which uses nothing in it.
    internal static class NamespaceHolder { }
}
