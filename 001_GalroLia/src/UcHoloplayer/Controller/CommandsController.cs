/*
 * Declares an internal controller class that has no members.
 */
using SimpleJSON;

namespace UcHoloplayer.Controller {
    
    class CommandsController {
    }
}
