// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>What SolveInstance reads its inputs from and writes its outputs to.</summary>
    public interface IGH_DataAccess
    {
        /// <summary>
        /// Grasshopper's IGH_DataAccess also has overloads that name the parameter instead of
        /// giving its index, and members such as Iteration; this stub has only the index-based
        /// calls.
        /// </summary>
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>Host's part: reads a component's input VolatileData and writes its outputs (all at path {0} unless a tree).</summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component m_owner;

        public GH_DataAccess(GH_Component owner)
        {
            m_owner = owner;
        }

        /// <summary>The fed items (nulls skipped), or the registered default when none.</summary>
        private List<object> Items(int index)
        {
            var param = m_owner.Params.Input[index];
            var items = param.VolatileData.AllData().Where(o => o != null).ToList();
            if (items.Count == 0 && param.DefaultValue != null)
            {
                items.Add(param.DefaultValue);
            }
            return items;
        }

        /// <summary>
        /// Always reads the first non-null item of the whole input, branch after branch, where
        /// Grasshopper gives the item for the current iteration of SolveInstance.
        /// </summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var items = Items(index);
            if (items.Count == 0 || !GH_Convert.TryConvert(items[0], out T value))
            {
                return false;
            }
            destination = value;
            return true;
        }

        /// <summary>
        /// Flattens every branch into one list, where Grasshopper gives only the branch of the
        /// current iteration.
        /// </summary>
        public bool GetDataList<T>(int index, List<T> list)
        {
            int added = 0;
            foreach (var item in Items(index))
            {
                if (GH_Convert.TryConvert(item, out T value))
                {
                    list.Add(value);
                    added++;
                }
            }
            return added > 0;
        }

        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            var data = m_owner.Params.Input[index].VolatileData;
            foreach (var path in data.Paths)
            {
                var branch = tree.EnsurePath(path);
                foreach (var item in data.Branch(path))
                {
                    if (item != null && GH_Convert.TryConvert(item, out T value))
                    {
                        branch.Add(value);
                    }
                }
            }
            return tree.PathCount > 0;
        }

        /// <summary>
        /// Appends at path {0} on every call, where Grasshopper places the item at the path of the
        /// current iteration.
        /// </summary>
        public bool SetData(int index, object data)
        {
            m_owner.Params.Output[index].VolatileData.Add(data, new GH_Path(0));
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            var branch = m_owner.Params.Output[index].VolatileData.EnsurePath(new GH_Path(0));
            if (data != null)
            {
                branch.AddRange(data.Cast<object>());
            }
            return true;
        }

        public bool SetDataTree(int index, IGH_DataTree tree) => CopyTree(index, tree?.Paths, p => tree.get_Branch(p));

        public bool SetDataTree(int index, IGH_Structure tree) => CopyTree(index, tree?.Paths, p => tree.get_Branch(p));

        private bool CopyTree(int index, IList<GH_Path> paths, Func<GH_Path, IList> branchOf)
        {
            var output = m_owner.Params.Output[index].VolatileData;
            if (paths == null)
            {
                return false;
            }
            foreach (var path in paths)
            {
                output.EnsurePath(path).AddRange(branchOf(path).Cast<object>());
            }
            return true;
        }
    }

    /// <summary>Conversions between raw values, goo and geometry.</summary>
    public static class GH_Convert
    {
        /// <summary>The geometry inside a goo or wrapper, the geometry itself, or null.</summary>
        public static GeometryBase ToGeometryBase(object data)
        {
            while (data is IGH_Goo goo)
            {
                var inner = goo.ScriptVariable();
                if (ReferenceEquals(inner, goo))
                {
                    break;
                }
                data = inner;
            }
            return data as GeometryBase;
        }

        /// <summary>Rounds each edge to the nearest pixel.</summary>
        public static Rectangle ToRectangle(RectangleF rectangle)
        {
            return Rectangle.FromLTRB(
                (int)Math.Round(rectangle.Left), (int)Math.Round(rectangle.Top),
                (int)Math.Round(rectangle.Right), (int)Math.Round(rectangle.Bottom));
        }

        /// <summary>Host's part: an item as T: as is, through goo CastTo/ScriptVariable, wrapped into goo, or a number/text conversion.</summary>
        internal static bool TryConvert<T>(object item, out T result)
        {
            result = default;
            if (item is T direct)
            {
                result = direct;
                return true;
            }
            if (item is IGH_Goo goo)
            {
                T target = default;
                if (goo.CastTo(ref target))
                {
                    result = target;
                    return true;
                }
                item = goo.ScriptVariable();
                if (item is T inner)
                {
                    result = inner;
                    return true;
                }
            }
            if (item == null)
            {
                return false;
            }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)))
            {
                return TryWrap(item, out result);
            }
            return TryChangeType(item, out result);
        }

        /// <summary>Wraps a raw value into the goo type T (GH_Curve, GH_Brep, ..., GH_ObjectWrapper, or any GH_Goo&lt;V&gt;).</summary>
        private static bool TryWrap<T>(object item, out T result)
        {
            result = default;
            IGH_Goo wrapped = item switch
            {
                Curve c => new GH_Curve(c),
                Brep b => new GH_Brep(b),
                Hatch h => new GH_Hatch(h),
                InstanceReferenceGeometry r => new GH_InstanceReference(r),
                int i => new GH_Integer(i),
                _ => new GH_ObjectWrapper(item),
            };
            if (wrapped is T t)
            {
                result = t;
                return true;
            }
            if (!typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var goo = Activator.CreateInstance(typeof(T));
                if (goo is IGH_RawGoo raw && raw.TrySetRaw(item))
                {
                    result = (T)goo;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Number, boolean and text conversions (text parsed with the invariant culture).</summary>
        private static bool TryChangeType<T>(object item, out T result)
        {
            result = default;
            var inv = CultureInfo.InvariantCulture;
            object value = null;
            bool numeric = item is int || item is double || item is float || item is long || item is short || item is decimal;
            var target = typeof(T);
            if (target == typeof(double))
            {
                if (numeric)
                {
                    value = Convert.ToDouble(item, inv);
                }
                else if (item is string s && double.TryParse(s, NumberStyles.Float, inv, out var d))
                {
                    value = d;
                }
            }
            else if (target == typeof(int))
            {
                if (numeric)
                {
                    value = (int)Math.Round(Convert.ToDouble(item, inv));
                }
                else if (item is string s && double.TryParse(s, NumberStyles.Float, inv, out var d))
                {
                    value = (int)Math.Round(d);
                }
            }
            else if (target == typeof(bool))
            {
                if (numeric)
                {
                    value = Convert.ToDouble(item, inv) != 0.0;
                }
                else if (item is string s && bool.TryParse(s, out var b))
                {
                    value = b;
                }
            }
            else if (target == typeof(string))
            {
                value = item is IFormattable f ? f.ToString(null, inv) : item.ToString();
            }
            if (value == null)
            {
                return false;
            }
            result = (T)value;
            return true;
        }
    }
}
