#pragma once
// Stand-in for FluidX3D's src/defines.hpp: only the switch lines that a prepared case sets.
#define FP16S
#define BENCHMARK
//#define EQUILIBRIUM_BOUNDARIES
//#define SUBGRID
//#define INTERACTIVE_GRAPHICS
