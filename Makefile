# make        builds the service, the native stand-ins in stubs/ and the tests
# make check  builds them and runs the tests under Mono
# make start  starts the service on the sample system of stubs/sample (HARDWARE=FILE for another
#             hardware file); make stop stops it
BUILD := $(CURDIR)/build
SAMPLE := $(BUILD)/sample
STUBS := $(patsubst stubs/%.c,$(BUILD)/lib%.so,$(filter-out stubs/hwfile.c,$(wildcard stubs/*.c)))
TESTS := tests/bin/Debug/net48
HARDWARE ?= $(CURDIR)/stubs/sample/hardware.txt

# The environment that stands in for Windows: Mono's registry and event log, %windir%, the
# simulated hardware file, the folder of the stand-ins' shared state, and the stand-ins themselves.
SAMPLE_ENV := MONO_REGISTRY_PATH=$(SAMPLE)/registry MONO_EVENTLOG_TYPE=local:$(SAMPLE)/eventlog \
	windir=$(SAMPLE)/windir MONO_IOMAP=all PXI_HW_FILE=$(HARDWARE) \
	PXI_STATE_DIR=$(SAMPLE)/state LD_LIBRARY_PATH=$(BUILD)

all: $(STUBS)
	dotnet build tests/IxvaRa.Tests.csproj

$(BUILD)/lib%.so: stubs/%.c stubs/hwfile.c stubs/hwfile.h
	mkdir -p $(BUILD)
	cc -shared -fPIC -O2 -Wall -o $@ $< stubs/hwfile.c -ldl

check: all
	cd $(TESTS) && MONO_IOMAP=all LD_LIBRARY_PATH=$(BUILD) mono xunit.console.exe IxvaRa.Tests.dll -noshadow

# A fresh copy of the sample's registry, with its paths pointed at this checkout.
sample: all
	rm -rf $(SAMPLE)
	mkdir -p $(SAMPLE)/windir $(SAMPLE)/state $(SAMPLE)/eventlog
	cp -r stubs/sample/registry $(SAMPLE)/registry
	find $(SAMPLE)/registry -name values.xml -exec sed -i 's|@SAMPLE@|$(CURDIR)/stubs/sample|; s|@BUILD@|$(BUILD)|' {} +

start: sample
	$(SAMPLE_ENV) mono-service -l:$(SAMPLE)/IxvaRa.lock src/bin/Debug/net48/IxvaRa.exe

stop:
	kill $$(cat $(SAMPLE)/IxvaRa.lock)

.PHONY: all check sample start stop
