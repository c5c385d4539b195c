using System.Reflection;

#pragma warning disable 1591

[assembly: AssemblyTitle("NCollectorStudio")]
[assembly: AssemblyCompany("belvitia")]
[assembly: AssemblyProduct("NCollectorStudio")]
[assembly: AssemblyCopyright("Copyright © belvitia 2012")]
[assembly: AssemblyVersion("3.7.0.2917")]
