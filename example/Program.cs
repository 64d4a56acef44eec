using System;

class Program
{
    /// <summary>
    /// Ví dụ: thử serial nếu có, kiểm tra đăng ký, nếu chưa thì tạo file request
    /// </summary>
    static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            bool accepted = DataID.CreateRegistrationFile(args[0]);
            Console.WriteLine(accepted ? "Serial accepted." : "Serial refused.");
        }

        if (DataID.IsAppRegistered())
        {
            Console.WriteLine("The application is registered.");
        }
        else
        {
            Console.WriteLine("The application is not registered.");
            if (DataID.CreateRequestFile("request.dat"))
            {
                Console.WriteLine("request.dat written: send it to the holder of the secret key.");
            }
            else
            {
                Console.WriteLine("request.dat could not be written.");
            }
        }
    }
}
