/*
 * Holds constants shared by the other classes: the child-object names that identify the two
 * settings objects, web.config XPath locations, and the comma used to join and split selection
 * sets.
 */
using System;

namespace PeopleEditor
{
    public static class Globals
    {
        public static readonly Guid FeatureID = 
            new Guid("e3e0bdff-7add-43eb-8a7b-49d7efa7a078");

        public const string CommonSettingsName = "PeoplePickerCommonSettings";
        public const string AdminSettingsName = "PeoplePickerAdminSettings";

        public const string WebConfigModificationAssemblyPath =
            "configuration/system.web/compilation/assemblies";

        public const string WebConfigModificationTagMappingPath =
            "configuration/system.web/pages/tagMapping";

        public static readonly char[] Delimiter = new char[] { ',' };
    }
}
