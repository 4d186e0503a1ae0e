/*
 * Decides whether closing may go ahead: a null answer stops it, false skips saving, and true
 * proceeds only if saving returns true.
 */
namespace BeamEC2.WPF.Helpers; 

public static class SaveBeforeClosing {
  public static async Task<bool> DecideAsync(Func<Task<bool?>> askToSave, Func<Task<bool>> save) {
    bool? result = await askToSave();

    if (result == null) {
      return false;
    }

    if (result == false) {
      return true;
    }

    return await save();
  }

}
