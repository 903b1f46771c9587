/*
 * App lifecycle status; values run 0 to 5, so the default is NONE.
 */
namespace Domain.Enums;

public enum AppStatus {
    NONE,
    ENROLL,
    INSTALL,
    UPDATE,
    UNINSTALL,
    STORAGE
}
