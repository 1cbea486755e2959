using System.Reflection;
using System.Runtime.CompilerServices;

using CysaTor;

// AppInfo reads these: the title and version make the caption, and Help > Website opens the URI.
[assembly: AssemblyTitle("Moem")]
[assembly: AssemblyDescription("A desktop outliner: pages of indented text nodes kept in a SQLite repository.")]
[assembly: AssemblyCopyright("Copyright (C) The Moem authors")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: ProductDate("2026-12-13")]
[assembly: ProductUri("https://moem.example/")]

[assembly: InternalsVisibleTo("Moem.Tests")]
