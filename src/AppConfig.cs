/*
 * Builds a ConvertService backed by a new ConvertPELBEFEN each time it is called.
 */
namespace RalreLix
{
    class AppConfig
    {

        public ConvertService convertService() {
            return new ConvertService(convertVan());
        }

        public ConvertVan convertVan() {
            return new ConvertPELBEFEN();
        }

    }
}
