using System.Reflection;

// Window1 shows the title and names the registry key from company and title; the description is
// the product id that the licence server is asked about.
[assembly: AssemblyTitle("PhotoLite")]
[assembly: AssemblyDescription("PhotoLite")]
[assembly: AssemblyCompany("Ralbevel Media GmbH")]
[assembly: AssemblyProduct("PhotoLite")]
[assembly: AssemblyCopyright("Copyright © Ralbevel Media GmbH")]
[assembly: AssemblyTrademark("http://www.photolite.example")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
