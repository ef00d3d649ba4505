// Stand-in for FluidX3D's src/graphics.cpp: only the line of its X11 window set-up before which a case's
// build sets the window size. Not compiled.
void x11_window_size(unsigned& width, unsigned& height) {
	if(width==0u||height==0u) { // fallback if Xrandr fails
		width = 800u; height = 600u;
	}
}
