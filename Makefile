EXAMPLE = example/bin/Debug/net48/Example.exe
export LD_LIBRARY_PATH := $(CURDIR)/stubs

.PHONY: build test run

stubs/libdesproc.so: stubs/desproc.c
	gcc -shared -fPIC -o stubs/libdesproc.so stubs/desproc.c -lcrypto

build: stubs/libdesproc.so
	dotnet build example

test: build
	MONO_REGISTRY_PATH=$$(mktemp -d) xvfb-run -a dotnet test tests

# socat 的 pty 对：COM1 给 Frm_Trans，uKey 是设备那一端
run: build
	socat pty,link=COM1,raw,echo=0 pty,link=uKey,raw,echo=0 & sleep 1; \
	mono $(EXAMPLE) $(TNO); kill $$!
