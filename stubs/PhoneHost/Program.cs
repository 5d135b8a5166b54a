using System;

namespace PhoneHost
{
    static class Program
    {
        static void Main()
        {
            var phone = new Phone(Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                phone.Run(line);
            }
        }
    }
}
