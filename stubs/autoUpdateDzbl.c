/* Stand-in for the maker's updater autoUpdateDzbl.dll, which can't be had: updates nothing and
   answers false. */
int AutoUpdate(void)
{
    return 0;
}
