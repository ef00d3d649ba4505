// Stand-in for Grasshopper (part of Rhino, which no registry serves and which can't run here): the members the
// plug-in calls, and what a host needs to feed inputs, run a solve and read outputs and runtime messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Types
{
    public class GH_ObjectWrapper
    {
        public GH_ObjectWrapper(object value) { Value = value; }
        public object Value { get; set; }
    }
}

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { primary, secondary }
    /// <summary>
    /// Real Grasshopper also offers tree access, which this stub lacks.
    /// </summary>
    public enum GH_ParamAccess { item, list }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
    }

    /// <summary>Wired data in VolatileData, else the parameter's own PersistentData.</summary>
    public class GH_Param
    {
        public GH_Param(string name, Type type, object persistentData = null) { Name = name; Type = type; PersistentData = persistentData; }
        public string Name { get; }
        public Type Type { get; }
        public bool Optional { get; set; }
        public object PersistentData { get; set; }
        public List<object> VolatileData { get; } = new List<object>();

        // Generic inputs hand on their values wrapped, typed ones convert them.
        internal IEnumerable<object> Values() =>
            (VolatileData.Count > 0 ? VolatileData : new List<object> { PersistentData }).Where(v => v != null).Select(v =>
                Type == typeof(object) ? v as GH_ObjectWrapper ?? new GH_ObjectWrapper(v)
                : v is IConvertible && !Type.IsInstanceOfType(v) ? Convert.ChangeType(v, Type, CultureInfo.InvariantCulture) : v);
    }

    public abstract class GH_Component : IGH_DataAccess
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        /// <summary>
        /// Nickname, description, category and subcategory are discarded here, while Grasshopper's
        /// GH_Component keeps them.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            RegisterInputParams(new GH_InputParamManager { Params = Params.Input });
            RegisterOutputParams(new GH_OutputParamManager { Params = Params.Output });
        }

        public string Name { get; }
        public string Message { get; set; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual System.Drawing.Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public void ClearRuntimeMessages() => _messages.Clear();
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        /// <summary>A new solution, as the host runs it: messages and outputs cleared, then the solve.</summary>
        public void ExpireSolution(bool recompute)
        {
            ClearRuntimeMessages();
            Params.Output.ForEach(p => p.VolatileData.Clear());
            // Solving happens at once inside this call; in Grasshopper, ExpireSolution(true) asks
            // the document to schedule a new solution instead.
            if (recompute) SolveInstance(this);
        }

        bool IGH_DataAccess.GetData<T>(int index, ref T destination)
        {
            foreach (var v in Params.Input[index].Values().OfType<T>()) { destination = v; return true; }
            return false;
        }
        bool IGH_DataAccess.GetDataList<T>(int index, List<T> list)
        {
            int count = list.Count;
            list.AddRange(Params.Input[index].Values().OfType<T>());
            return list.Count > count;
        }
        bool IGH_DataAccess.SetData(int index, object data)
        {
            Params.Output[index].VolatileData.Add(data);
            return true;
        }

        public class GH_InputParamManager
        {
            internal List<GH_Param> Params;
            public GH_Param this[int index] => Params[index];
            public void AddParameter(GH_Param param) => Params.Add(param);
            public void AddMeshParameter(string n, string nn, string d, GH_ParamAccess a) => Params.Add(new GH_Param(n, typeof(Rhino.Geometry.Mesh)));
            public void AddVectorParameter(string n, string nn, string d, GH_ParamAccess a, Rhino.Geometry.Vector3d def) => Params.Add(new GH_Param(n, def.GetType(), def));
            public void AddGenericParameter(string n, string nn, string d, GH_ParamAccess a) => Params.Add(new GH_Param(n, typeof(object)));
            public void AddTextParameter(string n, string nn, string d, GH_ParamAccess a, string def) => Params.Add(new GH_Param(n, typeof(string), def));
            public void AddIntegerParameter(string n, string nn, string d, GH_ParamAccess a, int def) => Params.Add(new GH_Param(n, def.GetType(), def));
            public void AddNumberParameter(string n, string nn, string d, GH_ParamAccess a, double def) => Params.Add(new GH_Param(n, def.GetType(), def));
            public void AddBooleanParameter(string n, string nn, string d, GH_ParamAccess a, bool def) => Params.Add(new GH_Param(n, def.GetType(), def));
        }

        public class GH_OutputParamManager
        {
            internal List<GH_Param> Params;
            public void AddTextParameter(string n, string nn, string d, GH_ParamAccess a) => Params.Add(new GH_Param(n, typeof(string)));
            public void AddGenericParameter(string n, string nn, string d, GH_ParamAccess a) => Params.Add(new GH_Param(n, typeof(object)));
        }
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }
}
