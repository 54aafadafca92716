// Build step: fits System.Data.SQLite.EF6 1.0.115.5 in bin/ to System.Data.SQLite 2.0.4.
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

class SQLiteFix
{
    /// <summary>
    /// Rewrites the library in bin/ in place, so it must run after that file and
    /// System.Data.SQLite.dll have been copied there.
    /// </summary>
    static void Main()
    {
        var path = "bin/System.Data.SQLite.EF6.dll";
        // Loading the bytes into memory means the assembly no longer depends on the file, so the
        // same path can be deleted and rewritten at the end.
        var asm = AssemblyDefinition.ReadAssembly(new MemoryStream(File.ReadAllBytes(path)));
        var mod = asm.MainModule;
        // This picks the four-parameter overload whose first parameter is a String. The
        // three-parameter calls found below are retargeted to it.
        var parse = ModuleDefinition.ReadModule("bin/System.Data.SQLite.dll").GetType("System.Data.SQLite.SQLiteConnection").Methods
            .First(x => x.Name == "ParseConnectionString" && x.Parameters.Count == 4 && x.Parameters[0].ParameterType.Name == "String");
        foreach (var m in mod.GetTypes().SelectMany(t => t.Methods).Where(m => m.HasBody))
        {
            var il = m.Body.GetILProcessor();
            // The instruction list is copied first, because inserting instructions while
            // enumerating the live collection would modify it mid-loop.
            foreach (var i in m.Body.Instructions.ToList())
            {
                if (i.Operand is MethodReference r && r.Name == parse.Name && r.Parameters.Count == 3)
                {
                    // Pushes a constant 0 as the extra last argument, so the stack matches the
                    // four-parameter signature.
                    il.InsertBefore(i, il.Create(OpCodes.Ldc_I4_0));
                    i.Operand = mod.ImportReference(parse);
                }
                // Any string literal in the IL has this SQL function name replaced, not just
                // command texts.
                if (i.Operand is string s)
                    i.Operand = s.Replace("last_rows_affected()", "changes()");
            }
        }
        File.Delete(path);
        asm.Write(path);
    }
}
