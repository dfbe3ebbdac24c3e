/*
 * Scans the document on the active Grasshopper canvas when Update is true and reports its objects
 * grouped by the assembly that defines each object's type. SolveInstance reads fourteen inputs and
 * gathers objects through CollectFromDocument, which can recurse into cluster documents found by
 * reflection. It then drops objects by the hidden, locked and type flags, and groups the rest into
 * PluginKey → ObjInfo lists, applying the name filters along the way. The grouped lists feed five
 * text trees (plugins, components, summary, canvas groups, unique types) and the optional JSON and
 * CSV files. Every exit path goes through SetOutputs, which also rewrites the component's Message
 * with plugin and object counts.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GrasshopperComponents.Components.Utils
{
    /// <summary>
    /// Компонент сканирует активное определение Grasshopper и выводит:
    /// 1) дерево Plugins: ветвь = плагин; элемент = имя компонента (версия), Id, Count и т.д.
    /// 2) дерево Components: ветвь = плагин; элемент = имя компонента, тип, Guid, координаты.
    /// 3) Summary (плоский список по плагинам), Groups, UniqueTypes + опциональный экспорт CSV/JSON.
    /// Поддерживает группы и (опционально) рекурсию по кластерам.
    /// </summary>
    public class ListComponentsByPluginComponent : RalriTo
    {
        /// <summary>
        /// Passes name, nickname, description, tab and panel to the base constructor; the Message
        /// set here is shown only until the first solve, after which SetOutputs replaces it with
        /// counts.
        /// </summary>
        public ListComponentsByPluginComponent()
          : base("List Components by Plugin", "PluginsMap",
                 "Scans active definition, groups all objects by plugins (Assembly) and generates summary.",
                 "EVVATROTest", "Utils")
        {
            Message = "EVVATRO Tools";
        }

        /// <summary>
        /// Grasshopper stores this GUID in saved definitions to identify the component, so changing
        /// it stops existing files from resolving to this class.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B1D6CF8F-2F0B-4BE6-B977-7C57B6F4F1E3");
        protected override GH_Exposure DefaultExposure => GH_Exposure.secondary;
        protected override System.Drawing.Bitmap Icon => null;

        /* ==================== GH I/O ==================== */

        protected override void RegisterInputParams(GH_InputParamManager p)
        {
            // Inputs are read by position in SolveInstance (indices 0 to 13 in this order), so
            // inserting or reordering a parameter here requires shifting those GetData indices
            // too.
            p.AddBooleanParameter("Update", "Update", "Set TRUE to update/rebuild output.", GH_ParamAccess.item, false);
            p.AddBooleanParameter("IncludeParams", "InclParams", "Include all Params/Sliders/Panels etc.", GH_ParamAccess.item, true);
            p.AddBooleanParameter("IncludeClusters", "InclClusters", "Include clusters in list (as objects).", GH_ParamAccess.item, true);
            p.AddBooleanParameter("RecurseClusters", "Recurse", "Recursively expand cluster contents.", GH_ParamAccess.item, true);
            p.AddBooleanParameter("IncludeDisabled", "InclDisabled", "Include disabled objects.", GH_ParamAccess.item, true);
            p.AddBooleanParameter("IncludeHidden", "InclHidden", "Include hidden objects.", GH_ParamAccess.item, true);
            p.AddBooleanParameter("IncludeLocked", "InclLocked", "Include locked objects.", GH_ParamAccess.item, true);
            p.AddBooleanParameter("SelectedOnly", "SelectedOnly", "Selected objects only.", GH_ParamAccess.item, false);

            p.AddTextParameter("FilterPlugin", "FilterPlugin", "Filter by plugin name (substring, case-insensitive).", GH_ParamAccess.item, string.Empty);
            p.AddTextParameter("FilterComponent", "FilterComp", "Filter by component name/type (substring, case-insensitive).", GH_ParamAccess.item, string.Empty);
            p.AddTextParameter("SortBy", "SortBy", "Sort by: 'plugin' | 'count' | 'component'. Default 'plugin'.", GH_ParamAccess.item, "plugin");

            // Only a base path is expected: the code appends ".json", "_plugins.csv" or
            // "_components.csv" itself, so a value ending in ".json" would yield "name.json.json".
            p.AddTextParameter("ExportPath", "ExportPath", "File path without extension (e.g. C:\\temp\\gh_plugins_map).", GH_ParamAccess.item, string.Empty);
            p.AddBooleanParameter("ExportJSON", "ExportJSON", "Export JSON on Update.", GH_ParamAccess.item, false);
            p.AddBooleanParameter("ExportCSV", "ExportCSV", "Export CSV on Update.", GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager p)
        {
            // Output order 0 to 5 here must match the indices used in SetOutputs.
            p.AddTextParameter("PluginsTree", "Plugins", "Plugin tree: branch = plugin; items = name (version) | Count | AssemblyName | Id", GH_ParamAccess.tree);
            p.AddTextParameter("ComponentsTree", "Components", "Component tree: branch = plugin; items = ComponentName [Type] (Guid) @ (X,Y)", GH_ParamAccess.tree);
            p.AddTextParameter("Summary", "Summary", "Summary table by plugins: Plugin | Version | Count | Assembly | Id", GH_ParamAccess.tree);
            p.AddTextParameter("Groups", "Groups", "Canvas groups: GroupName (Color) -> items = ObjectType :: Name [Nick] (Guid)", GH_ParamAccess.tree);
            p.AddTextParameter("UniqueTypes", "UniqueTypes", "Unique types and counts: TypeFullName -> Count", GH_ParamAccess.tree);
            p.AddTextParameter("Messages", "Messages", "Service messages/warnings/errors.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Inputs
            bool update = false;
            // These initial values match the registered defaults; a local keeps its value when
            // GetData cannot read the input.
            bool inclParams = true;
            bool inclClusters = true;
            bool recurseClusters = true;
            bool inclDisabled = true;
            bool inclHidden = true;
            bool inclLocked = true;
            bool selectedOnly = false;
            string filterPlugin = "";
            string filterComponent = "";
            string sortBy = "plugin";
            string exportPath = "";
            bool exportJSON = false;
            bool exportCSV = false;

            // Return values of GetData are discarded, so an unreadable input silently falls back
            // to the local's initial value rather than aborting the solve.
            _ = da.GetData(0, ref update);
            _ = da.GetData(1, ref inclParams);
            _ = da.GetData(2, ref inclClusters);
            _ = da.GetData(3, ref recurseClusters);
            _ = da.GetData(4, ref inclDisabled);
            _ = da.GetData(5, ref inclHidden);
            _ = da.GetData(6, ref inclLocked);
            _ = da.GetData(7, ref selectedOnly);
            _ = da.GetData(8, ref filterPlugin);
            _ = da.GetData(9, ref filterComponent);
            _ = da.GetData(10, ref sortBy);
            _ = da.GetData(11, ref exportPath);
            _ = da.GetData(12, ref exportJSON);
            _ = da.GetData(13, ref exportCSV);

            var messages = new List<string>();
            var pluginsTree = new DataTree<string>();
            var compsTree = new DataTree<string>();
            var summaryTree = new DataTree<string>();
            var groupsTree = new DataTree<string>();
            var uniqueTree = new DataTree<string>();

            // Scanning runs only on demand; with Update false every tree is output empty and the
            // only message is the prompt.
            if (!update)
            {
                messages.Add("Нажмите Update = TRUE для обновления.");
                SetOutputs(da, pluginsTree, compsTree, summaryTree, groupsTree, uniqueTree, messages);
                return;
            }

            // The null-conditional turns a missing canvas into a null document, so both "no
            // canvas" and "canvas without document" take the branch below.
            var doc = Grasshopper.Instances.ActiveCanvas?.Document;
            if (doc == null)
            {
                messages.Add("ActiveCanvas.Document не найден.");
                SetOutputs(da, pluginsTree, compsTree, summaryTree, groupsTree, uniqueTree, messages);
                return;
            }

            // Any exception from collection, grouping or export lands in the catch below; whatever
            // the trees held at that point is still output by the final SetOutputs call.
            try
            {
                // 1) Сбор объектов
                var collected = new List<Item>();
                // After this call, collected holds canvas objects plus, when recursing, the
                // objects of inner cluster documents tagged with their ClusterPath; cluster
                // objects themselves are present only if IncludeClusters is true.
                CollectFromDocument(doc, collected, recurseClusters, inclClusters, selectedOnly, messages);

                // 2) Фильтрация
                var filtered = new List<Item>();
                foreach (var it in collected)
                {
                    var obj = it.Obj;
                    if (!inclHidden && IsHidden(obj)) continue;
                    if (!inclLocked && IsLocked(obj)) continue;
                    // IsEnabled is defined as the negation of IsLocked, so with both flags false
                    // this check and the one above drop exactly the same objects.
                    if (!inclDisabled && !IsEnabled(obj)) continue;
                    // With IncludeParams false, anything that is neither a GH_Component nor a
                    // GH_Cluster is dropped, which removes standalone parameters, sliders, panels
                    // and also groups.
                    if (!inclParams && !(obj is GH_Component) && !(obj is GH_Cluster)) continue;
                    filtered.Add(it);
                }

                // 3) Группировка по плагину (сборке)
                var byPlugin = new Dictionary<PluginKey, List<ObjInfo>>();
                foreach (var item in filtered)
                {
                    var obj = item.Obj;
                    // Plugin identity comes from the assembly of the object's runtime type, so all
                    // objects whose classes live in one assembly end up in the same group.
                    var asm = obj.GetType().Assembly;
                    // This runs for every object, so the type scan inside TryGetAssemblyInfo is
                    // repeated for each object of the same assembly.
                    var asmInfo = TryGetAssemblyInfo(asm);
                    // PluginKey compares all four fields ignoring case, so two objects from one
                    // assembly produce equal keys and share a list in byPlugin.
                    var key = new PluginKey { Name = asmInfo.Name, Version = asmInfo.Version, Id = asmInfo.Id, AssemblyName = asm.GetName().Name };

                    var info = new ObjInfo
                    {
                        Id = obj.InstanceGuid,
                        Name = SafeName(obj.NickName, obj.Name),
                        NickName = obj.NickName,
                        TypeName = obj.GetType().FullName,
                        Category = TryGetCategory(obj),
                        SubCategory = TryGetSubCategory(obj),
                        Pivot = obj.Attributes?.Pivot ?? new PointF(0, 0),
                        Hidden = IsHidden(obj),
                        Locked = IsLocked(obj),
                        Enabled = IsEnabled(obj),
                        Source = item.ClusterPath == null ? "Canvas" : $"Cluster:{item.ClusterPath}"
                    };

                    // Фильтр по имени плагина/компонента
                    if (!string.IsNullOrWhiteSpace(filterPlugin))
                    {
                        // A whitespace-only filter is skipped; otherwise the plugin Name, or
                        // AssemblyName when Name is null, must contain the filter after
                        // lowercasing, e.g. filter "Tool" matches Name "ABCTools".
                        var fp = filterPlugin.ToLowerInvariant();
                        var pname = (key.Name ?? key.AssemblyName ?? "").ToLowerInvariant();
                        if (!pname.Contains(fp)) continue;
                    }
                    if (!string.IsNullOrWhiteSpace(filterComponent))
                    {
                        var fc = filterComponent.ToLowerInvariant();
                        // The display name and full type name are joined, so a match on either
                        // passes: filter "slider" keeps an object named "x" whose TypeName is
                        // "Grasshopper.Kernel.Special.GH_NumberSlider".
                        var full = (info.Name + " " + (info.TypeName ?? ""));
                        if (!full.ToLowerInvariant().Contains(fc)) continue;
                    }

                    // Keys are created lazily, so a plugin whose objects were all filtered out
                    // never gets an entry and appears in no output or export.
                    if (!byPlugin.TryGetValue(key, out var list))
                    {
                        list = new List<ObjInfo>();
                        byPlugin[key] = list;
                    }

                    list.Add(info);
                }

                // Сортировка плагинов (ключей)
                IEnumerable<KeyValuePair<PluginKey, List<ObjInfo>>> byPluginSorted;
                // The value is trimmed and lowercased, so " Count " selects count order; null
                // falls back to "plugin", and any unrecognised value uses the default branch.
                switch ((sortBy ?? "plugin").Trim().ToLowerInvariant())
                {
                    case "count":
                        // Largest groups come first; groups with equal counts are ordered by Name,
                        // or by AssemblyName when Name is null.
                        byPluginSorted = byPlugin.OrderByDescending(kv => kv.Value.Count).ThenBy(kv => kv.Key.Name ?? kv.Key.AssemblyName);
                        break;
                    // Sorting the lists in place also changes the component order seen by the JSON
                    // and CSV exports, because they read these same lists from byPlugin.
                    case "component":
                        // Сортируем и компоненты внутри каждого плагина; сами плагины — по имени
                        foreach (var kv in byPlugin)
                            kv.Value.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                        byPluginSorted = byPlugin.OrderBy(kv => kv.Key.Name ?? kv.Key.AssemblyName);
                        break;
                    case "plugin":
                    default:
                        // Orders by Name with AssemblyName as fallback; the lists inside each
                        // plugin keep their collection order.
                        byPluginSorted = byPlugin.OrderBy(kv => kv.Key.Name ?? kv.Key.AssemblyName);
                        break;
                }

                // 4) Построение деревьев
                int pathIndex = 0;
                // Type counts use a case-insensitive key, and objects with a null TypeName are
                // counted under the literal key "null".
                var uniq = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

                foreach (var kv in byPluginSorted)
                {
                    var key = kv.Key;
                    var list = kv.Value;

                    // Branch indices follow the sorted plugin order, and the same path is used in
                    // the plugins, components and summary trees, so branch {N} refers to the same
                    // plugin in all three.
                    var pathPlugin = new GH_Path(pathIndex++);

                    // Plugins tree
                    var pline = $"{key} | Count={list.Count} | Assembly={key.AssemblyName} | Id={key.Id}";
                    // Interpolating key calls PluginKey.ToString, giving the name plus "(version)"
                    // when a version exists.
                    pluginsTree.Add(pline, pathPlugin);

                    // Components tree
                    foreach (var i in list)
                    {
                        // Pivot coordinates are cast to int, which truncates toward zero: a pivot
                        // of (120.7, -35.2) prints as "@ (120,-35)".
                        var compLine = $"{i.Name} [{i.TypeName}] ({i.Id}) @ ({(int)i.Pivot.X},{(int)i.Pivot.Y})" +
                                       $" | Cat={i.Category}/{i.SubCategory} | Hidden={(i.Hidden ? 1 : 0)} Locked={(i.Locked ? 1 : 0)} Enabled={(i.Enabled ? 1 : 0)} | Src={i.Source}";
                        compsTree.Add(compLine, pathPlugin);

                        // For a type not yet seen, TryGetValue leaves cnt at 0, so the first
                        // occurrence stores 1.
                        uniq.TryGetValue(i.TypeName ?? "null", out var cnt);
                        uniq[i.TypeName ?? "null"] = cnt + 1;
                    }

                    // Summary (дублируем по плагину)
                    summaryTree.Add($"{key} | Version={key.Version} | Count={list.Count} | Assembly={key.AssemblyName} | Id={key.Id}", pathPlugin);
                }

                // Groups
                AddGroupsTree(doc, groupsTree, new HashSet<IGH_DocumentObject>(filtered.ConvertAll(f => f.Obj)));

                // Unique Types (каждый тип — в своей ветке)
                int typeIndex = 0;
                // Types are listed by descending count with ties in key order; each type gets its
                // own branch {0}, {1}, ... independent of the plugin branches.
                foreach (var kv in uniq.OrderByDescending(x => x.Value).ThenBy(x => x.Key))
                {
                    uniqueTree.Add($"{kv.Key} -> {kv.Value}", new GH_Path(typeIndex++));
                }

                // 5) Экспорт
                if (!string.IsNullOrWhiteSpace(exportPath) && (exportJSON || exportCSV))
                {
                    // A bare file name gives an empty directory name; the resulting exception is
                    // swallowed here and writing proceeds with the path as given.
                    try { Directory.CreateDirectory(Path.GetDirectoryName(exportPath)); } catch { /* noop */ }

                    if (exportJSON)
                    {
                        // Export enumerates byPlugin directly rather than byPluginSorted, so
                        // plugin order in the JSON is the dictionary's enumeration order, not the
                        // SortBy order.
                        var json = BuildJson(byPlugin);
                        var cleanJsonPath = exportPath + ".json";
                        // Encoding.UTF8 writes a byte order mark at the start of the file; an
                        // existing file at this path is overwritten.
                        File.WriteAllText(cleanJsonPath, json, Encoding.UTF8);
                        messages.Add("JSON экспортирован: " + cleanJsonPath);
                    }

                    if (exportCSV)
                    {
                        var csvPlugins = BuildCsvPlugins(byPlugin);
                        var csvComps = BuildCsvComponents(byPlugin);
                        var pathPlugins = exportPath + "_plugins.csv";
                        var pathComps = exportPath + "_components.csv";
                        File.WriteAllText(pathPlugins, csvPlugins, Encoding.UTF8);
                        File.WriteAllText(pathComps, csvComps, Encoding.UTF8);
                        messages.Add("CSV экспортирован: " + pathPlugins + ", " + pathComps);
                    }
                }

                // This note is added whenever RecurseClusters is true, whether or not any cluster
                // was expanded; per-cluster failures appear separately as [WARN] lines.
                if (recurseClusters)
                    messages.Add("Кластеры: рекурсивное раскрытие выполнено (если удалось извлечь внутренний документ).");
            }
            catch (Exception ex)
            {
                // Only the exception message is reported; trees already filled before the failure
                // are still sent to the outputs below.
                messages.Add("Ошибка: " + ex.Message);
            }

            // Reached on both the success and the caught-error path, so outputs and Message are
            // always refreshed after an update.
            SetOutputs(da, pluginsTree, compsTree, summaryTree, groupsTree, uniqueTree, messages);
        }

        /* ==================== Сбор объектов (с рекурсией по кластерам) ==================== */

        private class Item
        {
            /// <summary>
            /// May itself be a GH_Cluster when clusters are included as objects; ClusterPath then
            /// names the document containing the cluster, not its contents.
            /// </summary>
            public IGH_DocumentObject Obj;
            public string ClusterPath; // null для верхнего уровня; "A/B" для вложенных
        }

        /// <summary>
        /// Walks doc.Objects in order, appending to the shared bag; the selection filter is applied
        /// at every level against each object's own Attributes, so inner objects of a cluster pass
        /// only when they are selected within their inner document.
        /// </summary>
        private void CollectFromDocument(GH_Document doc, List<Item> bag, bool recurseClusters, bool includeClustersAsObjects, bool selectedOnly, List<string> messages, string currentClusterPath = null)
        {
            if (doc == null) return;

            foreach (var iobj in doc.Objects)
            {
                // Objects without attributes compare as not selected and are skipped when
                // selectedOnly is true.
                if (selectedOnly && !(iobj.Attributes?.Selected == true)) continue;

                // Clusters never go into the bag as plain objects; with includeClustersAsObjects
                // false and recursion on, only their contents appear.
                if (iobj is GH_Cluster cl)
                {
                    if (includeClustersAsObjects)
                        bag.Add(new Item { Obj = cl, ClusterPath = currentClusterPath });

                    if (recurseClusters)
                    {
                        try
                        {
                            var innerDoc = TryGetClusterDocument(cl, messages);
                            if (innerDoc != null)
                            {
                                // The path grows by one segment per nesting level using the
                                // nickname, then the name, then "Cluster": cluster "B" inside
                                // cluster "A" gives "A/B".
                                var newPath = AppendClusterName(currentClusterPath, cl.NickName ?? cl.Name ?? "Cluster");
                                CollectFromDocument(innerDoc, bag, recurseClusters, includeClustersAsObjects, selectedOnly, messages, newPath);
                            }
                            else
                            {
                                // A cluster whose inner document cannot be obtained is still
                                // listed (if clusters are included), but its contents are absent
                                // and only this warning records it.
                                messages.Add("[WARN] Не удалось получить внутренний документ для кластера '" + (cl.NickName ?? cl.Name) + "'.");
                            }
                        }
                        catch (Exception ex)
                        {
                            messages.Add("[WARN] Ошибка рекурсии кластера '" + (cl.NickName ?? cl.Name) + "': " + ex.Message);
                        }
                    }
                }
                else
                {
                    bag.Add(new Item { Obj = iobj, ClusterPath = currentClusterPath });
                }
            }
        }

        /// <summary>
        /// Joins with "/" unless the base is empty: (null, "A") gives "A", and ("A", "B") gives
        /// "A/B".
        /// </summary>
        private static string AppendClusterName(string basePath, string name)
        {
            if (string.IsNullOrWhiteSpace(basePath)) return name;
            return basePath + "/" + name;
        }

        /// <summary>
        /// Looks for a definition object through reflection, then asks it for a Document property,
        /// then for a parameterless InstantiateNewDocument method; any reflection failure is
        /// swallowed and null is returned, which the caller reports as a warning.
        /// </summary>
        private GH_Document TryGetClusterDocument(GH_Cluster cluster, List<string> messages)
        {
            if (cluster == null) return null;

            // Вариант 1 — Definition.Document
            try
            {
                // The first property name found among the three wins even if its value is null;
                // the later names are not tried in that case.
                var propDef = cluster.GetType().GetProperty("Definition", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                             ?? cluster.GetType().GetProperty("ClonedDefinition", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                             ?? cluster.GetType().GetProperty("InternalDefinition", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                var defObj = propDef?.GetValue(cluster);
                if (defObj != null)
                {
                    var propDoc = defObj.GetType().GetProperty("Document", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (propDoc != null)
                    {
                        var innerDoc = propDoc.GetValue(defObj) as GH_Document;
                        if (innerDoc != null) return innerDoc;
                    }

                    // Used only when the Document property is missing or yields no GH_Document;
                    // the method is invoked with no arguments.
                    var miClone = defObj.GetType().GetMethod("InstantiateNewDocument", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (miClone != null)
                    {
                        var inner = miClone.Invoke(defObj, null) as GH_Document;
                        if (inner != null) return inner;
                    }
                }
            }
            catch { /* noop */ }

            return null;
        }

        /* ==================== Атрибуты компонентов ==================== */

        private static bool IsHidden(IGH_DocumentObject o)
        {
            // Objects that are not GH_DocumentObject, have no attributes, or expose neither
            // property count as not hidden, and so does any reflection error.
            try
            {
                var gha = o as GH_DocumentObject;
                var attrs = gha?.Attributes;
                if (attrs != null)
                {
                    var t = attrs.GetType();

                    // на разных сборках bool-свойства есть:
                    // IGH_Attributes.Visible / IGH_Attributes.Hidden
                    var pVisible = t.GetProperty("Visible", BindingFlags.Instance | BindingFlags.Public);
                    // A public bool Visible property is checked first and takes precedence over
                    // Hidden; its value is inverted, so Visible = false means hidden.
                    if (pVisible != null && pVisible.PropertyType == typeof(bool))
                    {
                        // Visible -> инвертируем в Hidden
                        return !(bool)pVisible.GetValue(attrs);
                    }

                    var pHidden = t.GetProperty("Hidden", BindingFlags.Instance | BindingFlags.Public);
                    if (pHidden != null && pHidden.PropertyType == typeof(bool))
                    {
                        return (bool)pHidden.GetValue(attrs);
                    }
                }
            }
            catch { /* noop */ }
            return false;
        }

        /// <summary>
        /// GH_ActiveObject exposes Locked directly; other objects are probed by reflection for a
        /// public bool Locked, and everything else counts as unlocked.
        /// </summary>
        private static bool IsLocked(IGH_DocumentObject o)
        {
            try
            {
                if (o is GH_ActiveObject gha)
                    return gha.Locked;

                var p = o.GetType().GetProperty("Locked", BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.PropertyType == typeof(bool))
                    return (bool)p.GetValue(o);
            }
            catch { /* noop */ }
            return false;
        }

        /// <summary>
        /// The result is always the inverse of IsLocked, so the Enabled field in every output and
        /// export is the opposite of Locked.
        /// </summary>
        private static bool IsEnabled(IGH_DocumentObject o)
        {
            // В GH нет универсального Enabled; считаем "enabled" если не locked.
            return !IsLocked(o);
        }

        /// <summary>
        /// Only GH_Component instances carry a category here; parameters, groups and other objects
        /// get an empty string, as in TryGetSubCategory.
        /// </summary>
        private static string TryGetCategory(IGH_DocumentObject o)
        {
            try
            {
                if (o is GH_Component comp)
                    return comp.Category;
            }
            catch { /* noop */ }
            return "";
        }

        private static string TryGetSubCategory(IGH_DocumentObject o)
        {
            try
            {
                if (o is GH_Component comp)
                    return comp.SubCategory;
            }
            catch { /* noop */ }
            return "";
        }

        /// <summary>
        /// Whitespace-only values count as missing: nickname " " with name "Area" gives "Area", and
        /// both blank gives "(no name)".
        /// </summary>
        private static string SafeName(string nick, string name)
        {
            if (!string.IsNullOrWhiteSpace(nick)) return nick;
            if (!string.IsNullOrWhiteSpace(name)) return name;
            return "(no name)";
        }

        /* ==================== Плагины и Assembly ==================== */

        private class PluginKey : IEquatable<PluginKey>
        {
            public string Name;          // из GH_AssemblyInfo.Name
            public string Version;       // из GH_AssemblyInfo.Version
            public string Id;            // идентификатор сборки (Guid из AssemblyInfo)
            public string AssemblyName;  // имя .dll сборки

            /// <summary>
            /// Each field is lowercased before hashing so keys that differ only in ASCII letter
            /// case, which Equals treats as equal, share a hash; null fields hash as empty strings.
            /// </summary>
            public override int GetHashCode()
            {
                return (Name ?? "").ToLowerInvariant().GetHashCode()
                     ^ (Version ?? "").ToLowerInvariant().GetHashCode()
                     ^ (Id ?? "").ToLowerInvariant().GetHashCode()
                     ^ (AssemblyName ?? "").ToLowerInvariant().GetHashCode();
            }

            /// <summary>
            /// All four fields must match ignoring case; two null fields compare equal, but a null
            /// and an empty string do not.
            /// </summary>
            public bool Equals(PluginKey other)
            {
                if (other == null) return false;
                return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Version, other.Version, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(AssemblyName, other.AssemblyName, StringComparison.OrdinalIgnoreCase);
            }

            public override bool Equals(object obj) => Equals(obj as PluginKey);
            /// <summary>
            /// Uses Name, or AssemblyName when Name is blank, and appends the version in
            /// parentheses: Name "Foo", Version "1.2" gives "Foo (1.2)", while an empty version
            /// gives just "Foo".
            /// </summary>
            public override string ToString()
            {
                var baseName = string.IsNullOrWhiteSpace(Name) ? AssemblyName : Name;
                var ver = string.IsNullOrWhiteSpace(Version) ? "" : " (" + Version + ")";
                return baseName + ver;
            }
        }

        /// <summary>
        /// Prefers the first non-abstract GH_AssemblyInfo subclass in the assembly, created through
        /// its parameterless constructor; if that fails or none exists, falls back to the
        /// assembly's own name and version with an empty Id.
        /// </summary>
        private (string Name, string Version, string Id) TryGetAssemblyInfo(Assembly asm)
        {
            if (asm == null) return ("Unknown", "", "");

            // GetTypes or the constructor may throw; the empty catch sends every such failure to
            // the fallback below.
            try
            {
                // Пытаемся найти тип, унаследованный от GH_AssemblyInfo, и создать экземпляр
                var type = asm.GetTypes().FirstOrDefault(tt => typeof(GH_AssemblyInfo).IsAssignableFrom(tt) && !tt.IsAbstract);
                if (type != null)
                {
                    if (Activator.CreateInstance(type) is GH_AssemblyInfo info)
                    {
                        // Id is the GUID declared by the plugin's assembly info, rendered in the
                        // standard hyphenated form.
                        return (info.Name, info.Version, info.Id.ToString());
                    }
                }
            }
            catch { }

            // Fallback: инфо о сборке
            try
            {
                var an = asm.GetName();
                return (an.Name, an.Version?.ToString() ?? "", "");
            }
            catch { }

            return ("Unknown", "", "");
        }

        /* ==================== Группы и уникальные типы ==================== */

        private void AddGroupsTree(GH_Document doc, DataTree<string> tree, HashSet<IGH_DocumentObject> filteredSet)
        {
            // Only groups directly in the canvas document are scanned, and every group gets a
            // header line in its own branch even when none of its members pass the filters.
            int branch = 0;
            foreach (var group in doc.Objects.OfType<GH_Group>())
            {
                var path = new GH_Path(branch++);
                var nick = group.NickName;
                var col = group.Colour;

                // The header shows the nickname or "(Group)" plus the colour's red, green and blue
                // components; alpha is omitted, e.g. "Inputs (RGB 255,0,0)".
                tree.Add($"{(string.IsNullOrWhiteSpace(nick) ? "(Group)" : nick)} (RGB {col.R},{col.G},{col.B})", path);

                foreach (var gid in group.ObjectIDs)
                {
                    // Member IDs that do not resolve to an object are skipped.
                    var obj = doc.FindObject(gid, true);
                    if (obj == null) continue;

                    // filteredSet comes from the list built before the plugin and component name
                    // filters, so those name filters do not affect group membership here.
                    if (filteredSet != null && !filteredSet.Contains(obj))
                        continue;

                    var line = $"{obj.GetType().Name} :: {SafeName(obj.NickName, obj.Name)} ({obj.InstanceGuid})";
                    tree.Add(line, path);
                }
            }
        }

        /* ==================== Выводы ==================== */

        private void SetOutputs(IGH_DataAccess da, DataTree<string> pluginsTree, DataTree<string> compsTree,
                                DataTree<string> summaryTree, DataTree<string> groupsTree, DataTree<string> uniqueTree,
                                List<string> messages)
        {
            // Indices mirror RegisterOutputParams; trees are assigned even when empty so stale
            // data from a previous solve is cleared.
            da.SetDataTree(0, pluginsTree);
            da.SetDataTree(1, compsTree);
            da.SetDataTree(2, summaryTree);
            da.SetDataTree(3, groupsTree);
            da.SetDataTree(4, uniqueTree);
            da.SetDataList(5, messages);

            try
            {
                // Counts plugin branches and all component lines, e.g. "3 plugins / 42 objs"; on
                // the early-return paths both trees are empty, giving "0 plugins / 0 objs".
                int branches = pluginsTree.BranchCount;
                int items = compsTree.DataCount;
                Message = $"{branches} plugins / {items} objs";
            }
            catch { /* noop */ }
        }

        /* ==================== Объект для экспорта ==================== */

        private class ObjInfo
        {
            public Guid Id;
            public string Name;
            public string NickName;
            public string TypeName;
            public string Category;
            public string SubCategory;
            /// <summary>
            /// Holds (0,0) when the object had no attributes, which cannot be told apart from an
            /// object placed at the origin.
            /// </summary>
            public PointF Pivot;
            public bool Hidden;
            public bool Locked;
            /// <summary>
            /// Always the inverse of Locked, because it is filled from IsEnabled.
            /// </summary>
            public bool Enabled;
            public string Source; // Canvas | Cluster:A/B
        }

        /* ==================== Экспорт ==================== */

        // --- JSON ---
        private string BuildJson(Dictionary<PluginKey, List<ObjInfo>> byPlugin)
        {
            // Builds the JSON by hand in a single line: an object with a "plugins" array, each
            // entry holding its key fields and a "components" array; the first* flags insert
            // commas only between elements.
            var sb = new StringBuilder();
            sb.Append("{\"plugins\":[");

            bool firstP = true;
            foreach (var kv in byPlugin)
            {
                if (!firstP) sb.Append(",");
                firstP = false;

                var key = kv.Key;
                var list = kv.Value;

                sb.Append("{");
                sb.Append($"\"name\":{J(key.Name ?? key.AssemblyName)},");
                sb.Append($"\"version\":{J(key.Version)},");
                sb.Append($"\"id\":{J(key.Id)},");
                sb.Append($"\"assembly\":{J(key.AssemblyName)},");
                sb.Append("\"components\":[");

                bool firstC = true;
                foreach (var c in list)
                {
                    if (!firstC) sb.Append(",");
                    firstC = false;
                    sb.Append("{");
                    sb.Append($"\"id\":{J(c.Id.ToString())},");
                    sb.Append($"\"name\":{J(c.Name)},");
                    sb.Append($"\"nickname\":{J(c.NickName)},");
                    sb.Append($"\"type\":{J(c.TypeName)},");
                    sb.Append($"\"category\":{J(c.Category)},");
                    sb.Append($"\"subcategory\":{J(c.SubCategory)},");
                    // Pivot values are written as bare integers truncated toward zero, matching
                    // the text tree.
                    sb.Append($"\"pivotX\":{(int)c.Pivot.X},\"pivotY\":{(int)c.Pivot.Y},");
                    sb.Append($"\"hidden\":{(c.Hidden ? "true" : "false")},");
                    sb.Append($"\"locked\":{(c.Locked ? "true" : "false")},");
                    sb.Append($"\"enabled\":{(c.Enabled ? "true" : "false")},");
                    sb.Append($"\"source\":{J(c.Source)}");
                    sb.Append("}");
                }

                sb.Append("]}");
            }

            sb.Append("]}");
            return sb.ToString();

            // Null becomes the JSON literal null; otherwise only backslash and double quote are
            // escaped before wrapping in quotes, so a\b"c becomes "a\\b\"c".
            static string J(string s)
            {
                if (s == null) return "null";
                return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
        }

        // --- CSV (2 файла) ---
        private string BuildCsvPlugins(Dictionary<PluginKey, List<ObjInfo>> byPlugin)
        {
            var sb = new StringBuilder();
            // Semicolon-separated with a header row; one row per plugin key.
            sb.AppendLine("Plugin;Version;Count;Assembly;Id");
            // Plugin rows are ordered by name here, unlike the JSON and components CSV, which
            // follow dictionary order.
            foreach (var kv in byPlugin.OrderBy(k => k.Key.Name ?? k.Key.AssemblyName))
            {
                var key = kv.Key;
                sb.AppendLine($"{Csv(key.Name ?? key.AssemblyName)};{Csv(key.Version)};{kv.Value.Count};{Csv(key.AssemblyName)};{Csv(key.Id)}");
            }
            return sb.ToString();
        }

        private string BuildCsvComponents(Dictionary<PluginKey, List<ObjInfo>> byPlugin)
        {
            var sb = new StringBuilder();
            // One row per object; the four plugin columns are repeated on each row so the file can
            // be read without the plugins CSV.
            sb.AppendLine("Plugin;Version;Assembly;Id;CompId;CompName;Type;Category;SubCategory;PivotX;PivotY;Hidden;Locked;Enabled;Source");
            foreach (var kvp in byPlugin)
            {
                var key = kvp.Key;
                foreach (var c in kvp.Value)
                {
                    sb.AppendLine(string.Join(";", new[]
                    {
                        Csv(key.Name ?? key.AssemblyName), Csv(key.Version), Csv(key.AssemblyName), Csv(key.Id),
                        Csv(c.Id.ToString()), Csv(c.Name), Csv(c.TypeName), Csv(c.Category), Csv(c.SubCategory),
                        ((int)c.Pivot.X).ToString(), ((int)c.Pivot.Y).ToString(),
                        c.Hidden?"1":"0", c.Locked?"1":"0", c.Enabled?"1":"0", Csv(c.Source)
                    }));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null becomes an empty field; a value containing a semicolon, quote, CR or LF is wrapped
        /// in quotes with inner quotes doubled, so a"b;c becomes "a""b;c".
        /// </summary>
        private static string Csv(string s)
        {
            if (s == null) return "";
            if (s.Contains(';') || s.Contains('"') || s.Contains('\n') || s.Contains('\r'))
                return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
    }
}
