/*
 * Tests the canvas listing component and the templates component, which share process-wide state:
 * the static Grasshopper.Instances slots and an application-data folder redirected through an
 * environment variable. The constructor gives each test a fresh temporary root, and Dispose
 * restores the variable, clears the Instances slots and deletes the root, so no test sees
 * another's state. Listing tests place objects on a GH_Document with Place, make it the active
 * canvas document through List, solve with Update true, then read output trees branch by branch.
 * Template tests write files into TemplatesDir and check outputs, warnings, context-menu items,
 * drawn pixels and mouse responses.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using GrasshopperComponents.Components.Info;
using GrasshopperComponents.Components.Parameters;
using GrasshopperComponents.Components.Solar;
using GrasshopperComponents.Components.Utils;
using Xunit;

namespace Tests
{
    // Every test that touches Grasshopper.Instances or the templates folder lives here (shared static state).
    public class CanvasToolsTests : IDisposable
    {
        /// <summary>
        /// The id the listing reports for this project's own plugin; the text, JSON and CSV
        /// expectations all embed it.
        /// </summary>
        private const string CalviNixId = "4e38c9d2-3d6f-45a7-8698-d5f74ead936e";
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own empty root,
        /// and template files from one test never show up in another.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "h10-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor overwrites the variable, so Dispose can put it back; if it
        /// was unset, this is null, and restoring null removes the variable again.
        /// </summary>
        private readonly string m_xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        // Mono reads XDG_CONFIG_HOME at each GetFolderPath call, so ApplicationData points into m_root.
        public CanvasToolsTests()
        {
            Directory.CreateDirectory(m_root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_root);
        }

        /// <summary>
        /// Restoring the variable and nulling all three Instances slots comes before deleting the
        /// root, so a later test starts with no canvas, server or editor.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_xdg);
            Instances.ActiveCanvas = null;
            Instances.DocumentServer = null;
            Instances.DocumentEditor = null;
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// Because ApplicationData resolves under m_root, this is the templates folder the
        /// component searches; tests create it only when they need it.
        /// </summary>
        private string TemplatesDir => Path.Combine(m_root, "CalviNix", "templates");

        /// <summary>
        /// Sets the nickname and pivot before adding the object, so the listing sees them; returns
        /// the object with its own type so tests can keep its InstanceGuid.
        /// </summary>
        private static T Place<T>(GH_Document doc, T obj, string nick, float x, float y) where T : GH_DocumentObject
        {
            obj.NickName = nick;
            obj.Attributes.Pivot = new PointF(x, y);
            doc.AddObject(obj, false);
            return obj;
        }

        /// <summary>
        /// The listing reads the active canvas's document, so the canvas is set first; the leading
        /// true is the Update input, and the remaining inputs follow in input order.
        /// </summary>
        private static ListComponentsByPluginComponent List(GH_Document doc, params object[] inputs)
        {
            Instances.ActiveCanvas = new GH_Canvas { Document = doc };
            return Host.Solve(new ListComponentsByPluginComponent(), new object[] { true }.Concat(inputs).ToArray());
        }

        /// <summary>
        /// Reads branch {branch} of the given output as strings, e.g. Branch(c, 1, 0) gives the
        /// first plugin's object lines.
        /// </summary>
        private static string[] Branch(GH_Component c, int output, int branch) =>
            c.Params.Output[output].VolatileData.Branch(new GH_Path(branch)).Cast<string>().ToArray();

        [Fact]
        public void ListsCanvasObjectsByPluginWithGroupAndExportsJsonAndCsv()
        {
            var doc = new GH_Document();
            var sun = Place(doc, new SunVectorSunCalcComponent(), "Sun", 10.7f, 20.2f);
            var tpl = Place(doc, new TemplatesComponent(), "Tpls", 50, 60);
            Place(doc, new Param_Support(), "S", 0, 0);
            var group = Place(doc, new GH_Group { Colour = Color.FromArgb(10, 20, 30) }, "Main", 0, 0);
            group.ObjectIDs.AddRange(new[] { sun.InstanceGuid, tpl.InstanceGuid });
            var export = Path.Combine(m_root, "out", "map");

            // Ten nulls leave the filter inputs at their defaults; the export base path then comes
            // with two true flags, and the test expects both the .json file and the two CSV files.
            var c = List(doc, null, null, null, null, null, null, null, null, null, null, export, true, true);

            var plugins = c.Out<string>(0);
            // Two plugins: the project's own, with Count=3 (Sun, Tpls, S), and Grasshopper's, with
            // Count=1 (the group).
            Assert.Equal(2, plugins.Count);
            Assert.Equal($"CalviNix (1.0.0.0) | Count=3 | Assembly=GrasshopperComponents | Id={CalviNixId}", plugins[0]);
            Assert.StartsWith("Grasshopper (", plugins[1]);
            Assert.Contains("| Count=1 | Assembly=Grasshopper | Id=", plugins[1]);
            // The pivot (10.7, 20.2) is listed as (10,20), so it is truncated rather than rounded:
            // 10.7 would round to 11.
            Assert.Equal($"Sun [{typeof(SunVectorSunCalcComponent).FullName}] ({sun.InstanceGuid}) @ (10,20) | Cat=EVVATROTest/Solar | Hidden=0 Locked=0 Enabled=1 | Src=Canvas",
                Branch(c, 1, 0)[0]);
            // With the default sort, the three objects keep their placement order.
            Assert.Equal(new[] { "Sun", "Tpls", "S" }, Branch(c, 1, 0).Select(l => l.Split(' ')[0]));
            // Output 3 starts each group with its name and colour, then lists one line per member
            // as type :: nickname (guid).
            Assert.Equal(new[] { "Main (RGB 10,20,30)", $"SunVectorSunCalcComponent :: Sun ({sun.InstanceGuid})", $"TemplatesComponent :: Tpls ({tpl.InstanceGuid})" },
                Branch(c, 3, 0));
            // Exactly four lines of output 4 end in " -> 1"; four objects are placed, and the
            // Message below also reports 4 objs.
            Assert.Equal(4, c.Out<string>(4).Count(u => u.EndsWith(" -> 1")));
            Assert.Equal("2 plugins / 4 objs", c.Message);

            var json = File.ReadAllText(export + ".json");
            // The JSON file opens with the plugins array and the project's own plugin first.
            Assert.StartsWith("{\"plugins\":[{\"name\":\"CalviNix\",\"version\":\"1.0.0.0\",\"id\":\"" + CalviNixId + "\"", json);
            Assert.Contains($"{{\"id\":\"{sun.InstanceGuid}\",\"name\":\"Sun\",\"nickname\":\"Sun\",\"type\":\"{typeof(SunVectorSunCalcComponent).FullName}\",\"category\":\"EVVATROTest\",\"subcategory\":\"Solar\",\"pivotX\":10,\"pivotY\":20,\"hidden\":false,\"locked\":false,\"enabled\":true,\"source\":\"Canvas\"}}", json);
            // Closing "}]}]}" ends the last object, the objects array, the plugin entry, the
            // plugins array and the root.
            Assert.EndsWith("}]}]}", json);
            var csvPlugins = File.ReadAllLines(export + "_plugins.csv");
            Assert.Equal(new[] { "Plugin;Version;Count;Assembly;Id", $"CalviNix;1.0.0.0;3;GrasshopperComponents;{CalviNixId}" }, csvPlugins.Take(2));
            Assert.StartsWith("Grasshopper;", csvPlugins[2]);
            var csvComps = File.ReadAllLines(export + "_components.csv");
            // One header line plus one line for each of the four objects.
            Assert.Equal(5, csvComps.Length);
            // Semicolon-separated fields: the pivot 50;60, then hidden 0, locked 0, enabled 1,
            // then the source.
            Assert.Contains($"CalviNix;1.0.0.0;GrasshopperComponents;{CalviNixId};{tpl.InstanceGuid};Tpls;{typeof(TemplatesComponent).FullName};FenriTix;Info;50;60;0;0;1;Canvas", csvComps);
        }

        /// <summary>
        /// Each plugin gets its own branch of output 1, the project's own first and Grasshopper's
        /// (cluster, group) second. Sort "component" orders names alphabetically (S Sun Tpls).
        /// Excluding params drops S, excluding clusters drops Clu, and excluding locked drops Tpls
        /// from the list and from the group members. Selected-only keeps just Sun. The plugin and
        /// component filters match case-insensitively. A null members value skips the group check
        /// because the group is not listed then.
        /// </summary>
        [Theory]
        // inclParams, inclClusters, inclLocked, selectedOnly, plugin filter, component filter, sort -> listed names, group members
        [InlineData(true, true, true, false, "", "", "component", "S Sun Tpls | Clu Main", "Sun Tpls")]
        [InlineData(false, true, true, false, "", "", "plugin", "Sun Tpls | Clu", "Sun Tpls")]
        [InlineData(true, false, true, false, "", "", "plugin", "Sun Tpls S | Main", "Sun Tpls")]
        [InlineData(true, true, false, false, "", "", "plugin", "Sun S | Clu Main", "Sun")]
        [InlineData(true, true, true, true, "", "", "plugin", "Sun", "Sun")]
        [InlineData(true, true, true, false, "GRASS", "", "plugin", "Clu Main", null)]
        [InlineData(true, true, true, false, "", "sunvector", "plugin", "Sun", null)]
        public void FiltersAndSortDecideWhatIsListed(bool inclParams, bool inclClusters, bool inclLocked, bool selectedOnly,
            string plugin, string component, string sort, string expected, string? members)
        {
            var doc = new GH_Document();
            var sun = Place(doc, new SunVectorSunCalcComponent(), "Sun", 0, 0);
            var tpl = Place(doc, new TemplatesComponent { Locked = true }, "Tpls", 0, 0);
            Place(doc, new Param_Support(), "S", 0, 0);
            Place(doc, new GH_Cluster(), "Clu", 0, 0);
            var group = Place(doc, new GH_Group(), "Main", 0, 0);
            group.ObjectIDs.AddRange(new[] { sun.InstanceGuid, tpl.InstanceGuid });
            sun.Attributes.Selected = true;

            var c = List(doc, inclParams, inclClusters, null, null, null, inclLocked, selectedOnly, plugin, component, sort);

            var tree = c.Params.Output[1].VolatileData;
            // Joins the first word (the nickname) of each line, with branches separated by " | ".
            Assert.Equal(expected, string.Join(" | ", tree.Paths.Select(p => string.Join(" ", tree.Branch(p).Cast<string>().Select(l => l.Split(' ')[0])))));
            if (members != null)
                Assert.Equal(members, string.Join(" ", Branch(c, 3, 0).Skip(1).Select(l => l.Split(' ')[2])));
        }

        [Fact]
        public void ListingWaitsForUpdateAndNeedsAnActiveDocument()
        {
            // With Update false the component only posts its idle message on output 5 and needs no
            // canvas.
            var idle = Host.Solve(new ListComponentsByPluginComponent(), false);
            Assert.Equal(new[] { "Нажмите Update = TRUE для обновления." }, idle.Out<string>(5));

            // A canvas with no document gives the error message on output 5, an empty output 0 and
            // zero counts in the Message.
            Instances.ActiveCanvas = new GH_Canvas();
            var c = Host.Solve(new ListComponentsByPluginComponent(), true);
            Assert.Equal(new[] { "ActiveCanvas.Document не найден." }, c.Out<string>(5));
            Assert.Empty(c.Out(0));
            Assert.Equal("0 plugins / 0 objs", c.Message);
        }

        [Fact]
        public void TemplatesListsFilesInOrderAndOpensTheChosenOne()
        {
            // The file in the sub folder is listed too, while notes.txt is not, because it is not
            // a .gh file; the expected order below is alpha, then zeta.
            Directory.CreateDirectory(Path.Combine(TemplatesDir, "sub"));
            var zeta = Path.Combine(TemplatesDir, "zeta_PLAN.gh");
            var alpha = Path.Combine(TemplatesDir, "sub", "alpha_basic_site.gh");
            File.WriteAllText(zeta, "z");
            File.WriteAllText(alpha, "a");
            File.WriteAllText(Path.Combine(TemplatesDir, "notes.txt"), "n");

            var c = Host.Solve(new TemplatesComponent());
            Assert.Equal(new[] { alpha, zeta }, c.Out<string>(0));
            Assert.Empty(c.Warnings());

            Instances.DocumentServer = new GH_DocumentServer();
            var shown = new GH_Document();
            Instances.ActiveCanvas = new GH_Canvas { Document = shown };
            using (var menu = new ContextMenuStrip())
            {
                c.AppendMenuItems(menu);
                var templates = (ToolStripMenuItem)menu.Items[menu.Items.Count - 1];
                var items = templates.DropDownItems;
                // Menu text is the file name without its extension, with underscores turned into
                // spaces and each word title-cased ("zeta_PLAN" gives "Zeta Plan"), followed by a
                // separator with empty text and the folder item.
                Assert.Equal(new[] { "Alpha Basic Site", "Zeta Plan", "", "Open Templates Folder..." }, items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(zeta, items[1].ToolTipText);

                // Without an editor the document is only added to the server.
                items[1].PerformClick();
                // The opened document is added to the server with the template's path, while the
                // canvas keeps showing the earlier document.
                Assert.Equal(1, Instances.DocumentServer.DocumentCount);
                Assert.Equal(zeta, Instances.DocumentServer[0].FilePath);
                Assert.Same(shown, Instances.ActiveCanvas.Document);

                // Once an editor exists, clicking a template also makes the new document the
                // canvas document.
                Instances.DocumentEditor = new GH_DocumentEditor();
                items[0].PerformClick();
                Assert.Equal(2, Instances.DocumentServer.DocumentCount);
                Assert.Same(Instances.DocumentServer[1], Instances.ActiveCanvas.Document);
                Assert.Equal(alpha, Instances.ActiveCanvas.Document.FilePath);
            }
        }

        [Fact]
        public void TemplatesWarnsAndMenuSaysSoWhenTheFolderHasNoTemplates()
        {
            // The folder exists but holds no .gh file, so the component must warn, rather than
            // treat the folder as missing.
            Directory.CreateDirectory(TemplatesDir);
            File.WriteAllText(Path.Combine(TemplatesDir, "readme.txt"), "n");

            var c = Host.Solve(new TemplatesComponent());
            Assert.Empty(c.Out(0));
            // A single warning names the searched folder and points to the context menu.
            Assert.Equal($"No templates found in: {TemplatesDir}\nRight-click component to open templates menu.", Assert.Single(c.Warnings()));
            using (var menu = new ContextMenuStrip())
            {
                c.AppendMenuItems(menu);
                var first = ((ToolStripMenuItem)menu.Items[menu.Items.Count - 1]).DropDownItems[0];
                Assert.Equal("(No templates found)", first.Text);
                // With no templates, the menu shows one disabled placeholder item instead of file
                // entries.
                Assert.False(first.Enabled);
            }
        }

        [Fact]
        public void TemplatesButtonIsDrawnBelowTheBodyAndOpensTheDropdown()
        {
            Directory.CreateDirectory(TemplatesDir);
            File.WriteAllText(Path.Combine(TemplatesDir, "site.gh"), "s");
            var c = new TemplatesComponent();
            var attributes = (GH_ComponentAttributes)c.Attributes;
            attributes.Pivot = new PointF(100, 100);
            // Layout must run before Bounds is read; the asserted width of at least 80 leaves room
            // for the button.
            attributes.PerformLayout();
            var b = attributes.Bounds;
            Assert.True(b.Width >= 80);

            using (var canvas = new GH_Canvas { Size = new Size(300, 300) })
            using (var bitmap = new Bitmap(300, 300))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // Both passes in the canvas's order: the body must not cover the button.
                attributes.RenderToCanvas(canvas, g, GH_CanvasChannel.Wires);
                attributes.RenderToCanvas(canvas, g, GH_CanvasChannel.Objects);
                // The dark button fills the 22-unit band at the bottom of the bounds; the light body stays above it.
                Assert.True(bitmap.GetPixel((int)(b.Left + b.Width / 2), (int)(b.Bottom - 11)).GetBrightness() < 0.3f);
                Assert.True(bitmap.GetPixel((int)(b.Left + b.Width / 2), (int)(b.Top + 5)).GetBrightness() > 0.5f);

                // A left click 5 units above the bottom lands in the 22-unit button band and is
                // handled; 30 units up falls in the body and is ignored, and so is a right click
                // in the band.
                Assert.Equal(GH_ObjectResponse.Handled,
                    attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(b.Left + 5, b.Bottom - 5))));
                Assert.Equal(GH_ObjectResponse.Ignore,
                    attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(b.Left + 5, b.Bottom - 30))));
                Assert.Equal(GH_ObjectResponse.Ignore,
                    attributes.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Right, new PointF(b.Left + 5, b.Bottom - 5))));
            }
        }
    }
}
