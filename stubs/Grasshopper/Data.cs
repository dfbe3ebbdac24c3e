// Stand-in for the host's SDK (Grasshopper), written from the project's callers: see README.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address such as {0;1}; compared by value.</summary>
    public class GH_Path : IEquatable<GH_Path>
    {
        private readonly int[] m_indices;

        public GH_Path(params int[] indices)
        {
            m_indices = indices == null ? new int[0] : (int[])indices.Clone();
        }

        public int[] Indices => (int[])m_indices.Clone();
        public int Length => m_indices.Length;

        /// <summary>A new path with one more element at the end.</summary>
        public GH_Path AppendElement(int element) => new GH_Path(m_indices.Concat(new[] { element }).ToArray());

        public bool Equals(GH_Path other) => other != null && m_indices.SequenceEqual(other.m_indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", m_indices) + "}";
    }

    /// <summary>A tree of branches (implemented by DataTree&lt;T&gt;).</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>A tree of goo branches (implemented by GH_Structure&lt;T&gt;).</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>Ordered branches of goo, keyed by path.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> m_branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public int PathCount => m_paths.Count;
        public int DataCount => m_branches.Values.Sum(b => b.Count);

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        /// <summary>The branch at path, or null.</summary>
        public List<T> get_DataList(GH_Path path) => m_branches.TryGetValue(path, out var b) ? b : null;

        public IList get_Branch(GH_Path path) => get_DataList(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_branches.TryGetValue(path, out var b))
            {
                b = new List<T>();
                m_branches[path] = b;
                m_paths.Add(path);
            }
            return b;
        }
    }
}

namespace Grasshopper
{
    /// <summary>Ordered branches of plain values, keyed by path.</summary>
    public class DataTree<T> : IGH_DataTree
    {
        private readonly List<GH_Path> m_paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> m_branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => m_paths.AsReadOnly();
        public int BranchCount => m_paths.Count;
        public int DataCount => m_branches.Values.Sum(b => b.Count);

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);

        /// <summary>The branch at path, or null.</summary>
        public List<T> Branch(GH_Path path) => m_branches.TryGetValue(path, out var b) ? b : null;

        /// <summary>Every item, branch after branch.</summary>
        public List<T> AllData() => m_paths.SelectMany(p => m_branches[p]).ToList();

        IList IGH_DataTree.get_Branch(GH_Path path) => Branch(path);

        /// <summary>The branch at path, made empty when missing.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            if (!m_branches.TryGetValue(path, out var b))
            {
                b = new List<T>();
                m_branches[path] = b;
                m_paths.Add(path);
            }
            return b;
        }
    }
}
