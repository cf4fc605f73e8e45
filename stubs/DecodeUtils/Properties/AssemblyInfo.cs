// Stand-in for the outside DecodeUtils library: lets the other decoder stand-ins drive the decoders
// without widening the public surface the project sees.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("DecodersHandler")]
[assembly: InternalsVisibleTo("MPLogDrawer")]
