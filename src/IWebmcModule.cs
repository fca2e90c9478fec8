/*
 * Contract for modules that report their URL prefix and usage text.
 */
namespace webmc
{
    interface IWebmcModule
    {
        string MYPATH { get;}
        string USAGE { get;}
    }
}
