// The jogging view and its tests create the jogging dialogs, which are internal.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TpsViewJogging")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TpsViewJogging.Tests")]
