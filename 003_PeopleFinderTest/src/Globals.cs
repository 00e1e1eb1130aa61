/*
 * Shared names: the child object names of both settings, the web.config XPath locations, the comma
 * delimiter for selection sets, and a feature GUID.
 */
using System;

namespace PeopleFinderTest
{
  public static class Globals
  {
    public const string CommonSettingsName = "IXNORIAPeoplePickerCommonSettings";
    public const string AdminSettingsName = "IXNORIAPeoplePickerAdminSettings";
    public const string WebConfigModificationAssemblyPath = "configuration/system.web/compilation/assemblies";
    /// <summary>
    /// Parent node under which the tagMapping entry is ensured at deployment.
    /// </summary>
    public const string WebConfigModificationTagMappingPath = "configuration/system.web/pages/tagMapping";
    
    /// <summary>
    /// Used both to split selection sets and to trim their trailing commas.
    /// </summary>
    public static readonly char[] Delimiter = new char[] {','}; 
    public static readonly Guid FeatureID = new Guid("e3e0bdff-7add-43eb-8a7b-49d7efa7a078");
  }
}
