using Grasshopper.Kernel;

namespace GUI
{
    /// <summary>Base of the plug-in's components: Grasshopper's solve runs Solve.</summary>
    public abstract class GH_BeautifulComponent : GH_Component
    {
        protected GH_BeautifulComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
        }

        protected abstract void Solve(IGH_DataAccess da);

        protected override void SolveInstance(IGH_DataAccess DA) => Solve(DA);

        /// <summary>Puts the named toggle input back to off.</summary>
        protected void ResetToggle(string name)
        {
            foreach (var param in Params.Input)
                if (param is GH_ToggleParam toggle && toggle.Name == name) toggle.PersistentData = false;
        }
    }

    /// <summary>A boolean button input: its state is what the component reads; a click turns it on and solves.</summary>
    public class GH_ToggleParam : GH_Param
    {
        private readonly GH_Component _owner;

        public GH_ToggleParam(string name, string nickname, string description, GH_Component owner, bool state)
            : base(name, typeof(bool), state)
        {
            _owner = owner;
        }

        public void Click()
        {
            PersistentData = true;
            _owner.ExpireSolution(true);
        }
    }

    /// <summary>A text input offering a fixed list, starting at initialText.</summary>
    public class GH_DropdownParam : GH_Param
    {
        public GH_DropdownParam(string[] options, string name, string nickname, string description, GH_Component owner, string initialText)
            : base(name, typeof(string), initialText)
        {
            Options = options;
        }

        public string[] Options { get; }
    }
}
