/*
 * Holds the signed-in user's fields; chat compares id and shows pic.
 */
namespace Dorvedor
{
    public class JWT
    {
        public string id;
        public string name;
        public string surname;
        public string email;
        public string type;
        public string rol;
        public string pic;
    }
}
