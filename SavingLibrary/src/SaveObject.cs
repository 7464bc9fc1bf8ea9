/*
 * Holds one setting's text form and the type label that tells Get how to parse it back.
 */
namespace SavingLibrary
{
    class SaveObject
    {
        public string value { get; set; }
        public string type { get; set; }

        public SaveObject(string valueIn, string typeIn)
        {
            value = valueIn;
            type = typeIn;
        }
    }
}
