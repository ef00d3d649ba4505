/*
 * Turns four inputs (reference speed, reference height, roughness length and a list of wind
 * directions) into one IAblBoundary object on the single output, which the Run component consumes,
 * and shows speed and height as the component message. Only the first direction survives into that
 * object.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using GUI;
using Rhino.Geometry;

namespace FluidX3D
{
    /// <summary>An atmospheric boundary layer inflow.</summary>
    public interface IAblBoundary
    {
        double ReferenceSpeed { get; }
        double ReferenceHeight { get; }
        double RoughnessLength { get; }
        Vector3d FlowDirection { get; }
    }

    /// <summary>The 'ABL Flow' component.</summary>
    public class AblFlowCMP : GH_BeautifulComponent
    {
        public AblFlowCMP()
            : base("ABL Flow", "ABL", "Atmospheric boundary layer inflow (log-law wind profile).", "Eddy3D", "08 | FluidX3D")
        {
        }

        public override Guid ComponentGuid => new Guid("E1F2A3B4-3C2D-4E3F-9A0B-1C2D3E4F5A63");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Reference Speed", "U", "Wind speed at the reference height (m/s).", GH_ParamAccess.item, 5.0);
            pManager.AddNumberParameter("Reference Height", "Z", "Reference height (m).", GH_ParamAccess.item, 10.0);
            pManager.AddNumberParameter("Roughness", "z0", "Aerodynamic roughness length (m).", GH_ParamAccess.item, 0.1);
            pManager.AddVectorParameter("Wind Directions", "D", "Direction(s) the wind blows to.", GH_ParamAccess.list, new Vector3d(0.0, 1.0, 0.0));
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("ABL", "ABL", "ABL inflow for the FluidX3D Run component.", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess da)
        {
            // These fallbacks equal the registered input defaults; GetData only writes when a
            // value of the asked type is found, so an input without a usable value keeps them.
            double speed = 5.0, height = 10.0, roughness = 0.1;
            var directions = new List<Vector3d>();
            da.GetData(0, ref speed);
            da.GetData(1, ref height);
            da.GetData(2, ref roughness);
            // List access collects every direction given; an empty list yields Vector3d.Unset as
            // the flow direction rather than the registered default.
            da.GetDataList(3, directions);
            // For the defaults this reads "5 m/s @ 10 m", since "0.#" drops a zero fraction.
            Message = $"{speed:0.#} m/s @ {height:0.#} m";
            // FluidX3D runs one direction per case: the Run component uses the first.
            da.SetData(0, new AblBoundary
            {
                ReferenceSpeed = speed,
                ReferenceHeight = height,
                RoughnessLength = roughness,
                FlowDirection = directions.Count > 0 ? directions[0] : Vector3d.Unset
            });
        }

        /// <summary>
        /// Settable only inside this component; consumers see the get-only IAblBoundary view of the
        /// values captured at solve time.
        /// </summary>
        private sealed class AblBoundary : IAblBoundary
        {
            public double ReferenceSpeed { get; set; }
            public double ReferenceHeight { get; set; }
            public double RoughnessLength { get; set; }
            public Vector3d FlowDirection { get; set; }
        }
    }
}
