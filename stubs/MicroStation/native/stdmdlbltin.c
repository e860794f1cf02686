/* Stand-in for MicroStation's stdmdlbltin.dll: forwards mdlView_setLevelDisplay into the stand-in host. */
typedef int (*set_level_display_fn)(void *modelRef, int view, int level, int on);
static set_level_display_fn set_level_display;

void standin_set_level_display(set_level_display_fn fn) { set_level_display = fn; }

int mdlView_setLevelDisplay(void *modelRef, int viewNumber, int levelId, int on)
{
    return set_level_display ? set_level_display(modelRef, viewNumber, levelId, on) : -1;
}
