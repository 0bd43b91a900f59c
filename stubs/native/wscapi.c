/*
 * Stand-in for Windows' wscapi.dll (Security Center), which SecurityCenter.cs calls and which
 * doesn't exist here. Built as libwscapi.so beside the program, where Mono finds it by name.
 * The health of each provider is read from a plain settings file, named by the environment
 * variable WSC_HEALTH_FILE (else wsc-health.txt in the working folder), one "<provider>=<health>"
 * line each, such as 0x4=0. A registered callback is made each time that file is written.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define E_FAIL ((int)0x80004005)
#define E_INVALIDARG ((int)0x80070057)
#define E_OUTOFMEMORY ((int)0x8007000E)

typedef void (*WscChangedNotification)(void *context);

struct registration {
    WscChangedNotification callback;
    void *context;
    volatile int stop;
    pthread_t thread;
};

static const char *health_file(void)
{
    const char *path = getenv("WSC_HEALTH_FILE");
    return path ? path : "wsc-health.txt";
}

static struct timespec written_at(void)
{
    struct stat st;
    struct timespec none = { 0, 0 };
    return stat(health_file(), &st) == 0 ? st.st_mtim : none;
}

int WscGetSecurityProviderHealth(int provider, int *health)
{
    int listed, value, found = 0;
    FILE *f = fopen(health_file(), "r");
    if (!f) return E_FAIL;
    while (!found && fscanf(f, " %i = %i", &listed, &value) == 2) {
        if (listed == provider) {
            *health = value;
            found = 1;
        }
    }
    fclose(f);
    return found ? 0 : E_FAIL;
}

static void *watch(void *arg)
{
    struct registration *r = arg;
    struct timespec last = written_at();
    while (!r->stop) {
        struct timespec now;
        usleep(20000);
        now = written_at();
        if (now.tv_sec != last.tv_sec || now.tv_nsec != last.tv_nsec) {
            last = now;
            r->callback(r->context);
        }
    }
    return NULL;
}

int WscRegisterForChanges(void *reserved, void **registration, WscChangedNotification callback, void *context)
{
    struct registration *r;
    if (!registration || !callback) return E_INVALIDARG;
    r = calloc(1, sizeof *r);
    if (!r) return E_OUTOFMEMORY;
    r->callback = callback;
    r->context = context;
    if (pthread_create(&r->thread, NULL, watch, r) != 0) {
        free(r);
        return E_FAIL;
    }
    *registration = r;
    return 0;
}

int WscUnRegisterChanges(void *registration)
{
    struct registration *r = registration;
    if (!r) return E_INVALIDARG;
    r->stop = 1;
    pthread_join(r->thread, NULL);
    free(r);
    return 0;
}
