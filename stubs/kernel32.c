/* Stand-in for Windows' kernel32.dll (see README): only LoadLibrary, GetProcAddress and
   FreeLibrary, by which the C# code loads the driver libraries at run time, on the Linux loader. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

/* '\' separates folders as on Windows. A bare name is looked for in this library's own folder, as
   Windows finds the driver libraries in its system folder. */
void *LoadLibrary(const char *name)
{
    char path[4096];
    Dl_info self;
    const char *folderEnd;
    snprintf(path, sizeof path, "%s", name);
    if (!strpbrk(name, "\\/") && dladdr((void *)LoadLibrary, &self) && (folderEnd = strrchr(self.dli_fname, '/')))
        snprintf(path, sizeof path, "%.*s/%s", (int)(folderEnd - self.dli_fname), self.dli_fname, name);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return dlopen(path, RTLD_NOW);
}

/* Windows answers NULL for a NULL module, where dlsym would search every loaded library. */
void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
