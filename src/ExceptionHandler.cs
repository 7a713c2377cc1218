/*
 * Routes any exception to the error log.
 */
using System;

namespace Midaro.ServiceConnector {
    public static class ExceptionHandler {
        
         public static void HandleException(Exception exception) {  
 
             Log.Error(exception); 
         } 
    }
}
