/*
 * Logs in to the application server named by the first two arguments with the user and password
 * given next, prints the server's date, then runs the fifth argument as SQL and prints the result
 * code followed by each returned row or the error text.
 */
using KAcPrereBD;
using System;

namespace Cliente
{
    /// <summary>
    /// Plays the COM client's part: Cliente.exe server port user password "sql".
    /// </summary>
    public static class Cliente
    {
        public static int Main(string[] args)
        {
            using (var acPrere = new KAcPrere())
            {
                acPrere.Set_Appserver(args[0], args[1]);
                object dataOut;
                string error;
                if (acPrere.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine(acPrere.BuscarFechaServidor());
                int result = acPrere.EjecutarSQL(new object[] { args[4] }, out dataOut, out error);
                Console.WriteLine(result);
                if (result == 0)
                {
                    foreach (var row in (object[])dataOut)
                        Console.WriteLine(row);
                }
                else
                    Console.WriteLine(error);
                // The exit code is 1 only when ProgramLogin returns 1; a failing SQL statement
                // still ends with 0.
                return 0;
            }
        }
    }
}
