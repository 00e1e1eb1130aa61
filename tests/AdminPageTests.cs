/*
 * Drives two admin pages through a request without a web server, all by reflection. It builds an
 * HttpContext whose query string names a web application, fills the page's protected control
 * fields with new controls, and calls the protected OnLoad, OnPreRender, OnContextChange and
 * BtnOK_Click in the order a request would. The shared scenario activates a feature, checks the
 * defaults shown, saves changed selections and reopens the page to read them back, then posts back
 * to another web application with the feature and to one without it. Every web application joins
 * the static SPFarm.Local, so the request's Id picks the one under test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PeopleEditorMenu.Layouts.PeopleEditorMenu;
using ValleNia.Layouts.ValleNia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002: the admin pages on the farm's web applications, selected by the request.
    /// </summary>
    public class AdminPageTests
    {
        /// <summary>
        /// Instance members that aren't public: this covers the pages' protected controls and
        /// handlers as well as Page's private isPostBack.
        /// </summary>
        private const BindingFlags Protected = BindingFlags.Instance | BindingFlags.NonPublic;

        static AdminPageTests()
        {
            // Pages read their configuration from the application that hosts them: this folder, at "/".
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Creates the page's controls as its view does and runs a first load for the web application.
        /// </summary>
        private static Page Open<TPage>(SPWebApplication webApp) where TPage : Page, new()
        {
            TPage page = new TPage();
            // The context must exist before the controls are made and loaded, since the selector's
            // CurrentItem reads HttpContext.Current.Request.
            Request(webApp);
            // IsFamily keeps only the protected fields, the ones markup would fill; each gets a
            // new control from its parameterless constructor.
            foreach (FieldInfo field in typeof(TPage).GetFields(Protected).Where(f => f.IsFamily))
            {
                field.SetValue(page, Activator.CreateInstance(field.FieldType));
            }
            // Only the scope list gets its items here, as its markup would give them; Selected
            // later reads back which of "true" and "false" the page picked.
            Control<ListControl>(page, "rblOnlySearchWithinSiteCollection").Items.AddRange(new[] { new ListItem("true"), new ListItem("false") });
            // Only the page's own handlers run, not those of its child controls, so the selector's
            // OnLoad never fires in these tests.
            Call(page, "OnLoad", EventArgs.Empty);
            Call(page, "OnPreRender", EventArgs.Empty);
            return page;
        }

        private static void Request(SPWebApplication webApp)
        {
            // The query string carries the Id in Guid.ToString's form, the form CurrentItem
            // compares against; the response goes to TextWriter.Null and is lost.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", "WebApplicationId=" + webApp.Id),
                                                  new HttpResponse(TextWriter.Null));
        }

        /// <summary>
        /// Posts the page back with the selector changed to another web application, as SharePoint's selector does.
        /// Mono's Page keeps IsPostBack in the field isPostBack.
        /// </summary>
        private static void PostBackTo(Page page, SPWebApplication webApp)
        {
            Request(webApp);
            // With IsPostBack true the selector would not raise ContextChange anyway, so
            // OnContextChange is called directly, between OnLoad and OnPreRender.
            typeof(Page).GetField("isPostBack", Protected).SetValue(page, true);
            Call(page, "OnLoad", EventArgs.Empty);
            Call(page, "OnContextChange");
            Call(page, "OnPreRender", EventArgs.Empty);
        }

        private static T Control<T>(Page page, string id)
        {
            return (T)page.GetType().GetField(id, Protected).GetValue(page);
        }

        private static void Call(Page page, string method, params object[] args)
        {
            // A single argument is passed through, for OnLoad and OnPreRender; any other count,
            // none included, becomes a null sender and EventArgs.Empty for handlers such as
            // BtnOK_Click.
            page.GetType().GetMethod(method, Protected).Invoke(page, args.Length == 1 ? args : new object[] { null, EventArgs.Empty });
        }

        private static string Selected(Page page, string id)
        {
            // Values of the selected items in list order, joined with commas and no spaces:
            // "true","false" with the second selected gives "false"; none selected gives "".
            return string.Join(",", Control<ListControl>(page, id).Items.Cast<ListItem>().Where(i => i.Selected).Select(i => i.Value));
        }

        private static void Select(Page page, string id, params string[] values)
        {
            foreach (ListItem item in Control<ListControl>(page, id).Items)
            {
                item.Selected = values.Contains(item.Value);
            }
        }

        private static void ShowsAndSavesTheSettings<TPage>(SPFeatureReceiver receiver, Guid featureId,
                                                           Func<SPWebApplication, string> storedCommonSet) where TPage : Page, new()
        {
            // The constructor adds it to SPFarm.Local, which the selector lists; naming it after
            // the page keeps the two facts' applications apart.
            SPWebApplication webApp = new SPWebApplication(typeof(TPage).Name, SPFarm.Local);
            PeopleEditorTests.Activate(webApp, receiver, featureId);

            Page page = Open<TPage>(webApp);

            Assert.False(Control<Label>(page, "lblErrorMessage").Visible);
            Assert.Equal(PeopleEditorTests.AllTypes, Selected(page, "cblSelectionSetCommon"));
            Assert.Equal(PeopleEditorTests.AllTypes, Selected(page, "cblSelectionSetElevated"));
            Assert.Equal("SiteAdmin", Selected(page, "rblAdminType"));
            // Activation copies the new application's scope flag, false here, into the settings.
            Assert.Equal("false", Selected(page, "rblOnlySearchWithinSiteCollection"));

            Select(page, "cblSelectionSetCommon", "User", "DL");
            Select(page, "cblSelectionSetElevated", "SPGroup");
            Select(page, "rblAdminType", "WebAdmin");
            Select(page, "rblOnlySearchWithinSiteCollection", "true");
            Call(page, "BtnOK_Click");

            // Read from storage through the project's own Common, so this checks what the click
            // saved, not what the controls show.
            Assert.Equal("User,DL", storedCommonSet(webApp));
            Assert.True(webApp.PeoplePickerSettings.OnlySearchWithinSiteCollection);
            // A fresh page with new controls can only show these values by reading them from
            // storage.
            page = Open<TPage>(webApp);
            Assert.Equal("User,DL", Selected(page, "cblSelectionSetCommon"));
            Assert.Equal("SPGroup", Selected(page, "cblSelectionSetElevated"));
            Assert.Equal("WebAdmin", Selected(page, "rblAdminType"));
            Assert.Equal("true", Selected(page, "rblOnlySearchWithinSiteCollection"));

            SPWebApplication other = new SPWebApplication(typeof(TPage).Name + " too", SPFarm.Local);
            PeopleEditorTests.Activate(other, receiver, featureId);
            // The page still shows the first application's changed values, so the defaults
            // asserted next must come from reloading for the new one.
            PostBackTo(page, other);

            Assert.Equal(PeopleEditorTests.AllTypes, Selected(page, "cblSelectionSetCommon"));
            Assert.Equal("SiteAdmin", Selected(page, "rblAdminType"));
            Assert.Equal("false", Selected(page, "rblOnlySearchWithinSiteCollection"));
            PostBackTo(page, new SPWebApplication("without the feature either", SPFarm.Local));
            Assert.True(Control<Label>(page, "lblErrorMessage").Visible);
            Assert.False(Control<Button>(page, "BtnOK").Enabled);

            // A first load, not a postback, on an application without the feature must disable the
            // form as well.
            page = Open<TPage>(new SPWebApplication("without the feature", SPFarm.Local));

            Assert.True(Control<Label>(page, "lblErrorMessage").Visible);
            Assert.NotEmpty(Control<Label>(page, "lblErrorMessage").Text);
            Assert.False(Control<Button>(page, "BtnOK").Enabled);
            Assert.False(Control<ListControl>(page, "cblSelectionSetCommon").Enabled);
        }

        [Fact]
        public void PeoplePickerAdminShowsAndSavesTheSettingsOfPeopleEditor()
        {
            ShowsAndSavesTheSettings<PeoplePickerAdmin>(new PeopleEditor.Features.Feature1.Feature1EventReceiver(),
                PeopleEditor.Globals.FeatureID, w => PeopleEditor.Common.CommonPeoplePickerSettings(w).SelectionSet);
        }

        [Fact]
        public void IXNORIAPeoplePickerAdminShowsAndSavesTheSettingsOfPeopleFinderTest()
        {
            ShowsAndSavesTheSettings<IXNORIAPeoplePickerAdmin>(new PeopleFinderTest.Features.Feature1.Feature1EventReceiver(),
                PeopleFinderTest.Globals.FeatureID, w => PeopleFinderTest.Common.CommonPeoplePickerSettings(w).SelectionSet);
        }
    }
}
