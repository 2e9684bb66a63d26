// The phone host's console: starts elleRia as the phone does, then reads the user's commands
// (see the README) from standard input and prints the screen after each.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            Console.WriteLine(phone.Launch());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "exit")
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine("$ " + line);
                Console.WriteLine(phone.Do(line));
            }
        }
    }
}
