/*
 * Adds a Grasshopper component with no inputs that finds .gh files, including those in subfolders,
 * under a templates folder in the user's application data directory and outputs their full paths.
 * The same scan feeds two menus: extra entries in the component's right-click menu, and a dropdown
 * raised by a button that the nested attributes draw below the component body. Picking an entry
 * loads that file with GH_DocumentIO, registers it with the document server and shows it on the
 * active canvas. The folder entry creates the directory if needed and opens it in Explorer. Every
 * solution and every menu opening rescans the disk, so new files appear without any cache to
 * clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;
using Point = System.Drawing.Point;

namespace GrasshopperComponents.Components.Info
{
    public class TemplatesComponent : RalriTo
    {
        /// <summary>
        /// Canvas height added under the component body for the button strip; Layout uses it both
        /// to grow Bounds and to place _buttonBounds.
        /// </summary>
        private const int ButtonHeight = 22;
        // The last dropdown shown; it is disposed when the next one is built.
        private ContextMenuStrip? _templatesDropdown;

        public TemplatesComponent()
            : base(
                "CalviNix Templates",
                "Tpls",
                "Quick access to CalviNix template files.\nClick the 'Templates' button on the component to browse and open templates.",
                "FenriTix",
                "Info"
            )
        {
        }

        /// <summary>
        /// Grasshopper matches saved components to this type through this GUID, so changing it
        /// stops existing definitions from finding the component.
        /// </summary>
        public override Guid ComponentGuid => new("f7e8d9c0-b1a2-3456-7890-abcdef123456");
        protected override bool IsDeveloperOnly => false;
        protected override GH_Exposure DefaultExposure => GH_Exposure.primary;
        protected override Bitmap Icon => null;

        public override void CreateAttributes()
        {
            // Swaps in the nested attributes that draw the button strip and route clicks on it to
            // ShowTemplatesDropdown.
            m_attributes = new TemplatesComponentAttributes(this);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Templates", "T", "List of template file paths", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Paths come out in the sorted order of the formatted display names, not in
            // file-system order.
            var templates = GetAvailableTemplates();
            var templatePaths = templates.ConvertAll(t => t.FullPath);
            DA.SetDataList(0, templatePaths);

            // An empty list is still written to the output; a missing folder also counts as empty,
            // and the warning shows the folder that was searched.
            if (templates.Count == 0)
            {
                string path = GetTemplatesPath();
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No templates found in: {path}\nRight-click component to open templates menu.");
            }
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            // Base items stay first and the templates submenu is appended after a separator.
            base.AppendAdditionalComponentMenuItems(menu);

            menu.Items.Add(new ToolStripSeparator());

            var templatesMenuItem = new ToolStripMenuItem("Templates");
            templatesMenuItem.ToolTipText = "Open an CalviNix template file";

            var templates = GetAvailableTemplates();

            if (templates.Count == 0)
            {
                var noTemplatesItem = new ToolStripMenuItem("(No templates found)");
                noTemplatesItem.Enabled = false;
                templatesMenuItem.DropDownItems.Add(noTemplatesItem);

                templatesMenuItem.DropDownItems.Add(new ToolStripSeparator());

                var openFolderItem = new ToolStripMenuItem("Open Templates Folder...");
                openFolderItem.Click += (s, e) => OpenTemplatesFolder();
                templatesMenuItem.DropDownItems.Add(openFolderItem);
            }
            else
            {
                foreach (var template in templates)
                {
                    var item = new ToolStripMenuItem(template.Name);
                    item.ToolTipText = template.FullPath;
                    // The foreach variable is a fresh one on each pass, so each item's handler
                    // opens its own path.
                    item.Click += (s, e) => OpenTemplate(template.FullPath);
                    templatesMenuItem.DropDownItems.Add(item);
                }

                templatesMenuItem.DropDownItems.Add(new ToolStripSeparator());

                var openFolderItem = new ToolStripMenuItem("Open Templates Folder...");
                openFolderItem.Click += (s, e) => OpenTemplatesFolder();
                templatesMenuItem.DropDownItems.Add(openFolderItem);
            }

            menu.Items.Add(templatesMenuItem);
        }

        private static string GetTemplatesPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(appData, "CalviNix", "templates");
        }

        private List<TemplateInfo> GetAvailableTemplates()
        {
            var templates = new List<TemplateInfo>();
            string templatesPath = GetTemplatesPath();

            // A missing folder yields an empty list without being created; only
            // OpenTemplatesFolder creates it.
            if (!Directory.Exists(templatesPath))
            {
                return templates;
            }

            try
            {
                // Subfolder names are dropped from the display name, so equal file names in two
                // subfolders produce identical entries that differ only in their tooltips.
                foreach (var filePath in Directory.GetFiles(templatesPath, "*.gh", SearchOption.AllDirectories))
                {
                    string name = Path.GetFileNameWithoutExtension(filePath);
                    name = FormatTemplateName(name);
                    templates.Add(new TemplateInfo { Name = name, FullPath = filePath });
                }

                // Ordinal case-insensitive comparison of the formatted names; List.Sort is
                // unstable, so entries with equal names can appear in either order.
                templates.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                // An exception partway through the scan ends the loop, and the files gathered so
                // far are returned unsorted.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Error reading templates: {ex.Message}");
            }

            return templates;
        }

        private static string FormatTemplateName(string fileName)
        {
            // Example: "site_PLAN_v2" splits into "site", "PLAN" and "v2", which become "Site",
            // "Plan" and "V2", giving "Site Plan V2".
            var parts = fileName.Split('_');
            for (int i = 0; i < parts.Length; i++)
            {
                // Leading, trailing or doubled underscores produce empty parts; they are skipped
                // so that [0] cannot throw, but they still add spaces when joined, so "a__b"
                // becomes "A  B".
                if (parts[i].Length > 0)
                {
                    parts[i] = char.ToUpper(parts[i][0]) + parts[i].Substring(1).ToLower();
                }
            }
            return string.Join(" ", parts);
        }

        private void OpenTemplate(string filePath)
        {
            try
            {
                // The file may have been removed after the menu was built, so its existence is
                // checked again when the entry is clicked.
                if (!File.Exists(filePath))
                {
                    MessageBox.Show($"Template file not found:\n{filePath}", "CalviNix",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                var docIo = new GH_DocumentIO();
                // Open reports failure by returning false, which is handled separately from thrown
                // exceptions.
                if (!docIo.Open(filePath))
                {
                    MessageBox.Show($"Failed to open template:\n{filePath}", "CalviNix",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var document = docIo.Document;
                if (document == null)
                    return;

                var docServer = Grasshopper.Instances.DocumentServer;
                if (docServer == null)
                    return;

                // Registering the document with the server happens before the canvas switch.
                // Without an editor or canvas, the document is only registered and not displayed.
                docServer.AddDocument(document);

                if (Grasshopper.Instances.DocumentEditor != null && Grasshopper.Instances.ActiveCanvas != null)
                {
                    Grasshopper.Instances.ActiveCanvas.Document = document;
                    Grasshopper.Instances.ActiveCanvas.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening template:\n{ex.Message}", "CalviNix",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OpenTemplatesFolder()
        {
            string path = GetTemplatesPath();

            try
            {
                if (!Directory.Exists(path))
                {
                    // The folder is created so that Explorer has a directory to open; later scans
                    // then find it as an empty folder.
                    Directory.CreateDirectory(path);
                }
                Process.Start("explorer.exe", path);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening folder:\n{ex.Message}", "CalviNix",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        internal void ShowTemplatesDropdown(Point screenLocation)
        {
            _templatesDropdown?.Dispose();
            // The new strip is stored in the field so the next call can dispose of it.
            var contextMenu = _templatesDropdown = new ContextMenuStrip();

            var templates = GetAvailableTemplates();

            // Unlike the right-click submenu, the separator and the folder entry are added once
            // after both branches.
            if (templates.Count == 0)
            {
                var noTemplatesItem = new ToolStripMenuItem("(No templates found)");
                noTemplatesItem.Enabled = false;
                contextMenu.Items.Add(noTemplatesItem);
            }
            else
            {
                foreach (var template in templates)
                {
                    var item = new ToolStripMenuItem(template.Name);
                    item.ToolTipText = template.FullPath;
                    item.Click += (s, e) => OpenTemplate(template.FullPath);
                    contextMenu.Items.Add(item);
                }
            }

            contextMenu.Items.Add(new ToolStripSeparator());

            var openFolderItem = new ToolStripMenuItem("Open Templates Folder...");
            openFolderItem.Click += (s, e) => OpenTemplatesFolder();
            contextMenu.Items.Add(openFolderItem);

            // The caller passes screen coordinates of the button's lower-left corner, so the
            // dropdown opens just below the button.
            contextMenu.Show(screenLocation);
        }

        private class TemplateInfo
        {
            public string Name { get; set; } = "";
            public string FullPath { get; set; } = "";
        }

        private sealed class TemplatesComponentAttributes : GH_ComponentAttributes
        {
            /// <summary>
            /// The component is widened to at least this many canvas units so the button caption
            /// fits.
            /// </summary>
            private const int MinButtonWidth = 80;
            private const string ButtonText = "Templates ▼";
            private RectangleF _buttonBounds;

            public TemplatesComponentAttributes(TemplatesComponent owner) : base(owner)
            {
            }

            /// <summary>
            /// Owner is always the TemplatesComponent passed to the constructor, so this cast
            /// holds.
            /// </summary>
            private TemplatesComponent TemplatesOwner => (TemplatesComponent)Owner;

            protected override void Layout()
            {
                // The base sizes the body and its parameters first; the code below only widens and
                // lengthens that result.
                base.Layout();

                var bounds = Bounds;
                // Example: a width of 50 gives an expand of 30; X moves left by 15 and the width
                // becomes 80, so the box stays centred on its original middle.
                if (bounds.Width < MinButtonWidth)
                {
                    float expand = MinButtonWidth - bounds.Width;
                    bounds.X -= expand / 2f;
                    bounds.Width = MinButtonWidth;
                }

                bounds.Height += ButtonHeight;
                Bounds = bounds;

                // This is built from Bounds after the assignment above, so the button fills the
                // full width of the new bottom strip.
                _buttonBounds = new RectangleF(
                    Bounds.Left,
                    Bounds.Bottom - ButtonHeight,
                    Bounds.Width,
                    ButtonHeight);
            }

            protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
            {
                base.Render(canvas, graphics, channel);

                // Render is called once per canvas channel; drawing only on Objects keeps the
                // button from being painted several times.
                if (channel != GH_CanvasChannel.Objects)
                    return;

                var buttonRect = GH_Convert.ToRectangle(_buttonBounds);
                var capsule = GH_Capsule.CreateTextCapsule(
                    buttonRect,
                    buttonRect,
                    GH_Palette.Black,
                    ButtonText,
                    2,
                    0);

                // The capsule follows the component's selected and locked state and is created
                // anew on each render, so it is disposed right after drawing.
                capsule.Render(graphics, Selected, Owner.Locked, false);
                capsule.Dispose();
            }

            public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    // CanvasLocation is in canvas coordinates, the same space as _buttonBounds, so
                    // no conversion is needed for the hit test.
                    if (_buttonBounds.Contains(e.CanvasLocation))
                    {
                        // The viewport maps the canvas point to control pixels at the current zoom
                        // and pan, and PointToScreen then turns that into screen coordinates for
                        // the menu.
                        var controlPoint = sender.Viewport.ProjectPoint(new PointF(_buttonBounds.Left, _buttonBounds.Bottom));
                        var screenPoint = sender.PointToScreen(Point.Round(controlPoint));
                        TemplatesOwner.ShowTemplatesDropdown(screenPoint);
                        // Returning Handled keeps the base from also treating the click as a
                        // selection or drag.
                        return GH_ObjectResponse.Handled;
                    }
                }

                return base.RespondToMouseDown(sender, e);
            }
        }
    }
}
