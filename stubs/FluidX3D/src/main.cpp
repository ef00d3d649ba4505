// Stand-in for FluidX3D's solver (a GPU solver is not rebuilt here): reports the switches on in the
// defines.hpp it was built with and the case's setup.cpp, and nothing else.
#include <fstream>
#include <iostream>
#include <string>
#include "defines.hpp"

int main(int argc, char* argv[]) {
	std::cout << "FluidX3D stand-in, switches on:"
#ifdef BENCHMARK
		<< " BENCHMARK"
#endif
#ifdef FP16S
		<< " FP16S"
#endif
#ifdef EQUILIBRIUM_BOUNDARIES
		<< " EQUILIBRIUM_BOUNDARIES"
#endif
#ifdef SUBGRID
		<< " SUBGRID"
#endif
#ifdef INTERACTIVE_GRAPHICS
		<< " INTERACTIVE_GRAPHICS"
#endif
		<< "\n";
	const std::string exe = argv[0];
	std::ifstream setup(exe.substr(0, exe.find_last_of("/\\")+1)+"../src/setup.cpp");
	std::cout << setup.rdbuf();
	return 0;
}
