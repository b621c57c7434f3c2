using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

[assembly: AssemblyTitle("Aras.Cmf.Publishing.Excel")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Aras Corp.")]
[assembly: AssemblyProduct("Aras.Cmf.Publishing.Excel")]
[assembly: AssemblyCopyright("Copyright © . All rights reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: GuidAttribute("8a52ddce-e9fd-49c1-9f93-ebae9abfeaee")]

[assembly: ComVisible(false)]
[assembly: CLSCompliant(true)]
[assembly: SecurityPermission(SecurityAction.RequestMinimum, SkipVerification = true)]

[assembly: AssemblyVersion("11.0.*")]
