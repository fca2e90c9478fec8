// Stand-in for the HTTP server library: namespaces that the add-in imports and takes no type from.
namespace HttpServer.Authentication { internal static class Namespace { } }
namespace HttpServer.Exceptions { internal static class Namespace { } }
namespace HttpServer.Helpers { internal static class Namespace { } }
namespace HttpServer.Logging { internal static class Namespace { } }
namespace HttpServer.Rules { internal static class Namespace { } }
namespace HttpServer.Sessions { internal static class Namespace { } }
