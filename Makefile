EXAMPLE = example/bin/Debug/net48/Example.exe
export LD_LIBRARY_PATH := $(CURDIR)/stubs

.PHONY: build test run

stubs/libdesproc.so: stubs/desproc.c
	gcc -shared -fPIC -o stubs/libdesproc.so stubs/desproc.c -lcrypto

build: stubs/libdesproc.so
	dotnet build example

test: build
	MONO_REGISTRY_PATH=$$(mktemp -d) xvfb-run -a dotnet test tests

run: build
	mono $(EXAMPLE) $(TNO)
