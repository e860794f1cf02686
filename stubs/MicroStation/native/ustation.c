/* Stand-in for MicroStation's ustation.dll: forwards mdlView_updateSingle into the stand-in host. */
typedef unsigned (*update_single_fn)(int view);
static update_single_fn update_single;

void standin_update_single(update_single_fn fn) { update_single = fn; }

unsigned mdlView_updateSingle(int viewNumber)
{
    return update_single ? update_single(viewNumber) : 1;
}
