/*
 * Command-line client that connects to the application server named by the first two arguments and
 * logs in with the next two. It then prints the server date and, when a fifth argument is given,
 * runs it as SQL and prints each returned row or the error text.
 */
using System;
using KBpMztemBD;

namespace Cliente
{
    /// <summary>
    /// Hace lo que hace el programa cliente: Cliente servidor puerto usuario clave [sql].
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            using (KBpMztem kb = new KBpMztem())
            {
                kb.Set_Appserver(args[0], args[1]);
                object datos;
                string error;
                int resultado = kb.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
                Console.WriteLine("ProgramLogin: " + resultado);
                // A result of 1 means the login was refused, so the process prints the error and
                // exits with 1.
                if (resultado == 1)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + kb.BuscarFechaServidor());
                if (args.Length > 4)
                {
                    if (kb.EjecutarSQL(new object[] { args[4] }, out datos, out error) == 0)
                    {
                        foreach (object fila in (object[])datos)
                        {
                            Console.WriteLine(fila);
                        }
                    }
                    else
                    {
                        Console.WriteLine(error);
                    }
                }
            }
            return 0;
        }
    }
}
