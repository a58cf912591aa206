/*
 * Renders the generated code straight to standard output by passing Console.Out to RenderClass.
 */
using System;

public class Program
{
    public static void Main()
    {
        new RenderClass().Render(Console.Out);
    }
}
