/*
 * Exercises the client's main window through xunit tests that run on the UI thread via Ui.Run and
 * share one Form1 held by Ui.Form, with the "client" collection keeping them from running in
 * parallel. The tests find the logged panel's menu buttons by AccessibleName, raise protected
 * Control event methods by reflection, and check the visible panel, colors and texts that result.
 * One test drives the program's entry point twice and restores the global URLs and form
 * afterwards, so the other tests still see the shared window.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TB_Client.controllers;
using Xunit;

namespace TB_Client.Tests
{
    [Collection("client")]
    public class WindowTests
    {
        /// <summary>
        /// Searches only one level below panelLogged, meaning the buttons of each direct child, so
        /// a more deeply nested button is not found; Single throws if no button or more than one
        /// carries the name.
        /// </summary>
        private static button Entry(string name)
        {
            return Ui.Form.panelLogged.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<button>()).Single(b => b.AccessibleName == name);
        }

        /// <summary>
        /// Calls a protected On... method of Control by name, which raises the matching event as if
        /// the user had acted; a misspelled name makes GetMethod return null and the call throw.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs args)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        [Fact]
        public void StartOpensTheWindowAndOnlyHttpSwapsTheServiceAddresses()
        {
            Ui.Run(() =>
            {
                Form1 shared = Ui.Form;
                string url = Nastaveni.url, url_php = Nastaveni.url_php;
                // Slots 0 and 1 hold the URLs seen after starting with "other", slots 2 and 3
                // those seen after starting with "http".
                string[] seen = new string[4];
                try
                {
                    foreach (string argument in new[] { "other", "http" })
                    {
                        // The handler removes itself on its first idle tick, so it inspects each
                        // freshly opened window once and then closes it before the next argument
                        // is started.
                        EventHandler idle = null;
                        idle = (s, e) =>
                        {
                            Application.Idle -= idle;
                            Form1 opened = Globals.form;
                            // Globals.form must point at the window the entry point created, not
                            // at the shared test form.
                            Assert.NotSame(shared, opened);
                            Assert.True(opened.Visible);
                            Assert.Contains(opened.panelLogged, opened.Controls.Cast<Control>());
                            Assert.Equal(6, opened.panelLogged.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<button>()).Count());
                            seen[argument == "http" ? 2 : 0] = Nastaveni.url;
                            seen[argument == "http" ? 3 : 1] = Nastaveni.url_php;
                            opened.Close();
                        };
                        Application.Idle += idle;
                        // Invokes Main with a single command-line argument.
                        typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { new[] { argument } });
                    }
                }
                finally
                {
                    // Restoring in finally keeps a failed assertion from leaving the swapped URLs
                    // and the closed form in the globals for later tests.
                    Nastaveni.url = url;
                    Nastaveni.url_php = url_php;
                    Globals.form = shared;
                }
                // The "other" run must leave both addresses unchanged, while the "http" run must
                // replace both with the fixed test addresses.
                Assert.Equal(new[] { url, url_php, "http://portal.example/prod", "http://sx3.portal.example/prod" }, seen);
            });
        }

        [Fact]
        public void MenuEntriesShowTheirPanelsAndKeepTheirHighlight()
        {
            Ui.Run(() =>
            {
                logged panel = Ui.Form.panelLogged;
                foreach (string name in new[] { "console", "about", "company", "premium", "deliveries" })
                {
                    button entry = Entry(name);
                    // Calls the click handler directly, with the label as sender, just as a click
                    // on the entry's label would.
                    entry.button_Click(entry.label, EventArgs.Empty);
                    Assert.Equal(name, panel.active);
                    // Exactly one non-button child among the panel's sections may be visible, and
                    // its Name must match the entry name.
                    Control shown = Ui.Form.panelLogged.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Single(c => c.Visible && !(c is button));
                    Assert.Equal(name, shown.Name);
                    // The active entry keeps its highlight when the mouse leaves, unlike the
                    // inactive entry tested below.
                    Raise(entry.label, "OnMouseLeave", EventArgs.Empty);
                    Assert.Equal(Ui.Form.menuHighlight, entry.BackColor);
                }
                // After the loop "deliveries" is active, so "about" is inactive and its color
                // returns to transparent on leave.
                button about = Entry("about");
                Raise(about.label, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Ui.Form.menuHighlight, about.BackColor);
                Raise(about.label, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.Transparent, about.BackColor);
                button exit = Entry("exit");
                Raise(exit.label, "OnMouseEnter", EventArgs.Empty);
                // The exit entry uses its own hover color instead of menuHighlight.
                Assert.Equal(Color.FromArgb(217, 83, 79), exit.BackColor);
                Raise(exit.label, "OnMouseLeave", EventArgs.Empty);
            });
        }

        [Fact]
        public void NarrowEntryShowsTheAlertInsteadOfTheCounter()
        {
            Ui.Run(() =>
            {
                button entry = new button();
                // Visibility follows the width set after showCounter: at 150 the counter shows,
                // and at 90 it hides while the alert shows.
                entry.showCounter = true;
                entry.Width = 150;
                Assert.True(entry.counter.Visible);
                entry.counter.Text = "3";
                entry.Width = 90;
                Assert.False(entry.counter.Visible);
                Assert.True(entry.alert.Visible);
            });
        }

        [Fact]
        public void AboutShowsTestersAsLinksAndTheBuildWhilePressed()
        {
            Ui.Run(() =>
            {
                // With no testers in jsonUser, the about panel reads the saved setting, whose
                // entries take the form id@name; the link text gets the name and
                // AccessibleDescription gets the id.
                Properties.Settings.Default.testers = new StringCollection { "7@Anna" };
                Ui.Form.jsonUser.testers.Clear();
                about cached = new logged().about;
                LinkLabel link = cached.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<LinkLabel>()).Single(l => l.Name.StartsWith("lbl_profile_") && l.Parent.Name == "panel1");
                Assert.Equal("Anna", link.Text);
                Assert.Equal("7", link.AccessibleDescription);

                // Once jsonUser has testers they take precedence over the setting, and building
                // the panel rewrites the setting in the same id@name form.
                Ui.Form.jsonUser.testers.Add(new Tester { id = 9, name = "Bob" });
                about fresh = new logged().about;
                Assert.Equal(new[] { "Bob" }, fresh.Controls.Cast<Control>().Single(c => c.Name == "panel1").Controls.OfType<LinkLabel>().Select(l => l.Text));
                Assert.Equal(new[] { "9@Bob" }, Properties.Settings.Default.testers.Cast<string>());
                // Loading an empty collection leaves the existing links in place.
                fresh.loadTesters(new StringCollection());
                Assert.Equal(new[] { "Bob" }, fresh.Controls.Cast<Control>().Single(c => c.Name == "panel1").Controls.OfType<LinkLabel>().Select(l => l.Text));
                // Returns the shared jsonUser to its earlier empty tester list.
                Ui.Form.jsonUser.testers.Clear();

                about shown = Ui.Form.panelLogged.about;
                Assert.Equal(Nastaveni.verze, shown.lblVerze.Text);
                MouseEventArgs press = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                // The version label shows the build only while the left button is held and returns
                // to the version on release.
                Raise(shown.lblVerze, "OnMouseDown", press);
                Assert.Equal("build " + Nastaveni.verzeBuild, shown.lblVerze.Text);
                Raise(shown.lblVerze, "OnMouseUp", press);
                Assert.Equal(Nastaveni.verze, shown.lblVerze.Text);
            });
        }

        [Fact]
        public void CompanyAndPremiumTakeTheirTextsAndImage()
        {
            Ui.Run(() =>
            {
                company panel = Ui.Form.panelLogged.company;
                Label loading = panel.Controls[0].Controls.OfType<Label>().Single();
                Assert.Equal(languages.stringy.nacitani, loading.Text);
                // The menu items are private fields, so reflection reads them to check their
                // localized texts.
                FieldInfo openProfile = typeof(company).GetField("openProfile", BindingFlags.NonPublic | BindingFlags.Instance);
                FieldInfo showMap = typeof(company).GetField("showOnaMapToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(languages.stringy.open_profile, ((ToolStripMenuItem)openProfile.GetValue(panel)).Text);
                Assert.Equal(languages.stringy.show_map, ((ToolStripMenuItem)showMap.GetValue(panel)).Text);

                premium premium = Ui.Form.panelLogged.premium;
                Assert.NotNull(premium.btnPrem.Image);
                Assert.Equal(languages.stringy.premium, premium.btnPrem.Text);
            });
        }
    }
}
