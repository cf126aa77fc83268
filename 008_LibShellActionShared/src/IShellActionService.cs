using System.Collections.Generic;
using System.ServiceModel;

namespace LibShellActionShared {
  [ServiceContract]
  public interface IShellActionService {
    /// <summary>
    /// method carries a MivotoFeature.Method value; fileList holds the selected paths.
    /// </summary>
    [OperationContract]
    void ExecuteShellAction(string method, IEnumerable<string> fileList);
  }
}
