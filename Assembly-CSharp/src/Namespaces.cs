// Namespaces of the game that PopupManager and ScoreManager import; the types of theirs that the
// game uses stand in the global namespace.
namespace AppCode.Client { }
namespace AppCode.Social { }
namespace JALVANEXClient { }
