/*
 * Wraps a Support so it can travel through Grasshopper wires, be copied and be saved into a
 * document. Duplicate builds a new Support with fresh VerticalProfile objects and copied section
 * curves. Write and Read store and restore each profile's plane, height and thickness under
 * indexed keys. The section curve is not written, so a Support read back from a file has profiles
 * whose Section is null.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GH_IO.Serialization;
using GH_IO.Types;
using Common.Models; // Support.cs живёт здесь

namespace GrasshopperComponents.Models
{
    public class SupportGoo : GH_Goo<Common.Models.Support>
    {
        public SupportGoo() { }

        public SupportGoo(Common.Models.Support src)
        {
            this.Value = src;
        }

        /// <summary>
        /// Profiles are rebuilt rather than shared: Plane is a value type and is copied, the
        /// section curve is duplicated, and a null section stays null through the ?. operator.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            // A null Value gives an empty goo rather than one wrapping an empty Support.
            if (this.Value == null)
                return new SupportGoo();
            var newList = new List<Common.Models.VerticalProfile>();
            foreach (var vp in this.Value.VerticalProfiles)
            {
                // ИСПОВЬЗУЕМ vp.Section и vp.Thickness
                var sectionDup = vp.Section?.DuplicateCurve();
                newList.Add(
                  new Common.Models.VerticalProfile(
                    vp.Plane,
                    vp.Height,
                    sectionDup,
                    vp.Thickness
                  )
                );
            }
            var newSupport = new SupportGoo(new Support(newList));
            return newSupport;
        }

        /// <summary>
        /// Only checks that a Value exists, so a Support with zero profiles counts as valid.
        /// </summary>
        public override bool IsValid => this.Value != null;
        public override string TypeName => "Support";
        public override string TypeDescription => "Custom Support with a list of VerticalProfiles";

        public override string ToString()
        {
            if (this.Value != null)
                return $"Support с {this.Value.VerticalProfiles.Count} вертикальными профилями";
            return "Null Support";
        }
        public override object ScriptVariable() => this.Value;

        #region Сериализация (Write/Read)

        /// <summary>
        /// Keys are written as HasValue, then Count, then Plane_i, Height_i and Thickness_i for
        /// each i from 0 to Count-1, and Read expects exactly these names. With two profiles the
        /// keys are Plane_0, Height_0, Thickness_0, Plane_1, Height_1 and Thickness_1.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            // «Есть ли вообще кастомное значение?»
            writer.SetBoolean("HasValue", this.Value != null);
            if (this.Value == null) return true;

            int count = this.Value.VerticalProfiles.Count;
            writer.SetInt32("Count", count);

            for (int i = 0; i < count; i++)
            {
                var vp = this.Value.VerticalProfiles[i];

                var rp = vp.Plane;
                // The GH_IO plane stores the origin and the X and Y axes as nine numbers. The
                // normal is not saved, because Read rebuilds it from the two axes.
                var gpPlane = new GH_IO.Types.GH_Plane(
                    rp.OriginX, rp.OriginY, rp.OriginZ,
                    rp.XAxis.X, rp.XAxis.Y, rp.XAxis.Z,
                    rp.YAxis.X, rp.YAxis.Y, rp.YAxis.Z
                );

                writer.SetPlane($"Plane_{i}", gpPlane);
                writer.SetDouble($"Height_{i}", vp.Height);
                writer.SetDouble($"Thickness_{i}", vp.Thickness);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            // проверяем HasValue
            bool hasValue = reader.GetBoolean("HasValue");
            // A Support saved as absent reads back as a null Value, which IsValid reports as
            // false.
            if (!hasValue)
            {
                // если Support не было, возвращаем empty
                this.Value = null;
                return true;
            }

            int count = reader.GetInt32("Count");
            var arr = new List<Common.Models.VerticalProfile>(count);

            for (int i = 0; i < count; i++)
            {
                Curve section = null; // не сериализуется, остаётся null

                var gpPlane = reader.GetPlane($"Plane_{i}");
                var origin = gpPlane.Origin;
                var xAxis = gpPlane.XAxis;
                var yAxis = gpPlane.YAxis;

                var newOrigin = new Point3d(origin.x, origin.y, origin.z);
                var newXAxis = new Vector3d(xAxis.x, xAxis.y, xAxis.z);
                var newYAxis = new Vector3d(yAxis.x, yAxis.y, yAxis.z);

                // The RhinoCommon Plane constructor that takes an origin and two axes derives the
                // normal from those axes.
                var plane = new Plane(newOrigin, newXAxis, newYAxis);
                double h = reader.GetDouble($"Height_{i}");
                double th = reader.GetDouble($"Thickness_{i}");

                // Section is passed as null here, so every profile read back has a null Section,
                // unlike the profiles built by components that set one.
                arr.Add(new Common.Models.VerticalProfile(plane, h, section, th));
            }

            this.Value = new Common.Models.Support(arr);
            return true;
        }

        public override bool CastTo<Q>(ref Q target)
        {
            // Если Grasshopper запрашивает преобразование в string, вернём ToString()
            if (typeof(Q) == typeof(string))
            {
                // Приведение boxed-объекта к Q
                object boxed = ToString();
                // A string can't be converted straight to the generic Q, so it is boxed to object
                // first. For a Support with 3 profiles, the target receives the same text that
                // ToString returns.
                target = (Q)boxed;
                return true;
            }

            // В остальных случаях пусть базовый класс пробует сам
            return base.CastTo(ref target);
        }
        #endregion
    }
}
